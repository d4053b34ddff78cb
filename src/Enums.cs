/// <summary>
/// Animation states an avatar can play; Total follows the last state and so equals their count.
/// </summary>
public enum AvatarAnim
{
    Idle,
    Dizzy,
    Hit,
    Die,
    Attack,
    Skill,
    Run,
    Dazhao,
    Total,
}

public enum MWAnimType
{
    Weapon_Ranged,
    Weapon_Melee,
    Avatar_Ranged,
    Avatar_Melee,
}
