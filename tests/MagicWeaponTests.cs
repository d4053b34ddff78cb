using ArtSharedDll;
using UnityEngine;
using Xunit;
using Rc = MagicWeaponAnimator.Retcode;

// Job 13: MagicWeaponAnimator over 0.25s frames, answering its Retcodes as the game does: the attack animation
// starts once the pre-move is done.
public class MagicWeaponTests : SceneTest
{
    const string Weapon = " 2ReleaseMagicWeapon 3PreCastAnimFinished 6PreMoveFinished 10AttackAndHideFinished 14PostMoveFinished 15AllDone";
    const string Avatar = " 1PreCastAnimFinished 4PreMoveFinished 8AttackAndHideFinished 10PostMoveFinished 11AllDone";
    const string Adjusted = " 2ReleaseMagicWeapon 3PreCastAnimFinished 6PreMoveFinished 10AttackAndHideFinished 16PostMoveFinished 17AllDone";

    // job 13: a weapon type (data on the weapon) is released at the skill's sub-object event (0.4s), an avatar type
    // (data on the caster, a "dummy" weapon) starts at once; the mover goes 2 along posOffsetList or to the target (x 3)
    // less moveTargetOffset at 4/s, hides 0.3s (or just one frame) into the attack, waits for its end and
    // postCastDelay, comes back (an avatar at once) and shows; fitted to the 1s move animation, 2/s and 1/s settings
    // give 1s * 2/s * 2 / 1s = 4/s out and 2s * 1/s * 1 / 1s = 2/s back
    [Theory]
    [InlineData(MWAnimType.Weapon_Ranged, 0.3f, Weapon)]
    [InlineData(MWAnimType.Weapon_Melee, 0.25f, Weapon)]
    [InlineData(MWAnimType.Avatar_Ranged, 0.3f, Avatar)]
    [InlineData(MWAnimType.Avatar_Melee, 0.25f, Avatar)]
    [InlineData(MWAnimType.Weapon_Melee, 0.25f, Adjusted, true)]
    public void RetcodesInOrder(MWAnimType type, float hideTime, string expected, bool adjust = false)
    {
        AvatarAppearance hero = StartPreview();
        MagicWeaponAnimData data = new MagicWeaponAnimData { animType = type, preMoveSpeed = adjust ? 2f : 4f, postMoveSpeed = adjust ? 1f : 4f, adjustMoveLenByMoveAnimLen = adjust, postCastDelay = 0.25f, hideTime = hideTime };
        data.moveTargetOffset = new Vector3(-1f, 0f, 0f);
        data.posOffsetList.Add(new Vector3(2f, 0f, 0f));
        // This takes both Weapon types to order at or below Weapon_Melee and both Avatar types
        // above it.
        bool weapon = type <= MWAnimType.Weapon_Melee;
        AvatarAppearance caster = AddAvatar(hero, "Caster", 0f, weapon ? null : data), mw = AddAvatar(hero, weapon ? "Fabao" : "dummy", 0f, weapon ? data : null);
        Transform target = new GameObject("Target").transform, mover = (weapon ? mw : caster).transform;
        target.position = new Vector3(3f, 0f, 0f);
        Renderer body = mover.GetComponentInChildren<SkinnedMeshRenderer>();
        VisualSkillInfo skill = PreviewScene.CreateSkill();
        skill.Deserialize();
        // Worked run for a weapon: it is released at step 2 (0.5s past 0.4s) and moves out on
        // steps 4-5 (2 at 1 per frame). It comes back on steps 12-13. Adjusted, it comes back at
        // 0.5 per frame, steps 12-15, hence 16 and 17.
        MagicWeaponAnimator a = new MagicWeaponAnimator(caster, mw, skill, Vector3.zero);
        a.Prepare(new[] { target });
        a.SetMoveAnim(false, caster.PlaySkill(skill));
        string log = "";
        // The step cap ends the loop if AllDone never comes; the log then differs from the
        // expected one.
        for (int step = 1, moving = 0, back = 0; step < 20 && !log.EndsWith("AllDone"); ++step)
        {
            Vector3 from = mover.localPosition;
            EngineHost.RunFrame(0.25f);
            Rc r = a.Update(0.25f);
            // Only a move's first frame is checked: 4/s * 0.25s = 1 out or back. The adjusted 2/s
            // return is left unchecked.
            if (step == moving || step == back)
                Assert.Equal(from + new Vector3(step == back ? -1f : 1f, 0f, 0f), mover.localPosition);
            if (r == Rc.None)
                continue;
            log += " " + step + r;
            if (r == Rc.PreCastAnimFinished)
                moving = step + 1;
            else if (r == Rc.PreMoveFinished && weapon)
                a.mwState = mw.PlayConbinedAnimation("Attack");
            else if (r == Rc.PreMoveFinished)
                a.avatarState = caster.PlaySkill(skill);
            else if (r == Rc.AttackAndHideFinished)
            {
                Assert.False(body.enabled);
                // An avatar comes back at once, so no step of its return is checked.
                back = weapon && !adjust ? step + 2 : 0;
            }
        }
        Assert.Equal(expected, log);
        Assert.True(body.enabled);
        Assert.Equal(Vector3.zero, mover.localPosition);
    }
}
