/*
 * Builds the preview objects the host program needs: a tagged main camera under a rig, an avatar
 * whose Model node carries a named bone tree, attach nodes and two clips, sample appearance and
 * skill data, and a MonoUpdater that joins avatar and data. Program calls CreateMainCamera,
 * CreateAvatar and CreateAvatarData before CreateUpdater, which takes the avatar and data those
 * return. The data refers back to scene names by string: raw clips "idle" and "attack", bones
 * "Bip01" and "Bip01 R Hand", spawn node "dummy_weapon", and the skill uses the data's "Attack"
 * clip.
 */
using ArtSharedDll;
using UnityEngine;

// The preview scene, as the Unity host would load it: a main camera, an avatar under a parent node,
// and the MonoUpdater that holds the avatar and its data.
public static class PreviewScene
{
    public static Camera CreateMainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        // MainCamera is the tag Unity's Camera.main looks for.
        go.tag = "MainCamera";
        go.transform.parent = new GameObject("CameraRig").transform;
        go.transform.localPosition = new Vector3(0f, 2f, -10f);
        // Program watches this Animation's isPlaying to print when camera shake starts and ends.
        go.AddComponent<Animation>();
        return go.AddComponent<Camera>();
    }

    // a Bip01 skeleton with its L and R bones and the dummy_* nodes
    public static AvatarAppearance CreateAvatar(string name, Transform parent)
    {
        GameObject avatar = new GameObject(name);
        avatar.transform.parent = parent;
        // Bones hang under a Model child, not the avatar root: the Animation, mirror data and
        // MirrorSkeleton go on Model, while AvatarAppearance goes on the avatar itself.
        Transform model = AddNode(avatar.transform, "Model", Vector3.zero);
        Transform root = AddNode(model, "Bip01", new Vector3(0f, 1f, 0f));
        Transform spine = AddNode(root, "Bip01 Spine", new Vector3(0f, 0.3f, 0f));
        // Names follow BoneSpecChecker: names with " L " are paired with their " R " twin as
        // swapped bones, other names starting with Bip01 (Bip01, Spine, Head) become central
        // bones, and the dummy_* nodes are the parts a role must have.
        AddNode(AddNode(spine, "Bip01 L Hand", new Vector3(-0.5f, 0.3f, 0f)), "dummy_left_hand", Vector3.zero);
        Transform rightHand = AddNode(spine, "Bip01 R Hand", new Vector3(0.5f, 0.3f, 0f));
        AddNode(rightHand, "dummy_right_hand", Vector3.zero);
        AddNode(rightHand, "dummy_weapon", new Vector3(0f, 0.2f, 0f));
        AddNode(AddNode(spine, "Bip01 Head", new Vector3(0f, 0.6f, 0f)), "dummy_top", new Vector3(0f, 0.3f, 0f));
        AddNode(spine, "dummy_hit", new Vector3(0f, 0.2f, 0.1f));
        AddNode(root, "Bip01 L Thigh", new Vector3(-0.2f, -0.1f, 0f));
        AddNode(root, "Bip01 R Thigh", new Vector3(0.2f, -0.1f, 0f));
        AddNode(model, "dummy_fabao", new Vector3(0f, 2f, -0.5f));
        AddNode(model, "Body", Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();

        Animation anim = model.gameObject.AddComponent<Animation>();
        // Clip names match the rawClipName values in CreateAvatarData; idle loops, while attack
        // plays once over its 1 second.
        AddClip(anim, "idle", 1f, WrapMode.Loop);
        AddClip(anim, "attack", 1f, WrapMode.Once);
        model.gameObject.AddComponent<SkeletonMirrorData>().RoleAutoRef();
        model.gameObject.AddComponent<MirrorSkeleton>();
        return avatar.AddComponent<AvatarAppearance>();
    }

    public static AvatarAppearanceData CreateAvatarData()
    {
        AvatarAppearanceData data = new AvatarAppearanceData { ID = "Hero", AvatarPrefab = "Hero", extraTexture = "Tex_Hero" };
        data.AvatarFxList.Add(new EntityEffectInfo { resPath = "Fx_Aura", parentBone = "Bip01", maxDuration = 30000000f });

        CombinedAnimationClip attack = new CombinedAnimationClip { animName = "Attack", rawClipName = "attack" };
        // All timings fall inside the 1 second attack clip: the slash appears at 0.2 for 0.5, the
        // shake starts at 0.5 for 0.3, and the sub-object spawns at 0.4 on dummy_weapon.
        attack.events.entityEffectList.Add(new EntityEffectInfo { resPath = "Fx_Slash", parentBone = "Bip01 R Hand", triggerTime = 0.2f, maxDuration = 0.5f });
        attack.events.shakeEffectList.Add(new ShakeEffectInfo { animationRes = new AnimationClip { name = "shake", length = 0.3f }, triggerTime = 0.5f, maxDuration = 0.3f });
        attack.subObjTimePosList.Add(new SubObjSpawnTimePos { parentBone = "dummy_weapon", createTime = 0.4f });
        data.AnimClips.Add(new CombinedAnimationClip { animName = "Idle", rawClipName = "idle" });
        data.AnimClips.Add(attack);
        return data;
    }

    public static VisualSkillInfo CreateSkill()
    {
        // combinedAnimationClip names the data's animName "Attack", not the raw clip "attack".
        VisualSkillInfo skill = new VisualSkillInfo { skillName = "Slash", combinedAnimationClip = "Attack", subObjList = new TimeLineSubObjectContainer() };
        AriseSubObjectInfo arise = new AriseSubObjectInfo();
        // The hit effect names no parentBone.
        arise.eventsAfterHit.entityEffectList.Add(new EntityEffectInfo { resPath = "Fx_Hit", maxDuration = 0.5f });
        skill.subObjList.ariseSubObjList.Add(arise);
        return skill;
    }

    public static MonoUpdater CreateUpdater(AvatarAppearance avatar, AvatarAppearanceData data)
    {
        MonoUpdater updater = new GameObject("Preview").AddComponent<MonoUpdater>();
        updater.mTargetApp = avatar;
        updater.mTargetAppData = data;
        return updater;
    }

    /// <summary>
    /// The parent is set before localPosition, so the offset is measured from the parent, e.g. the
    /// spine at (0, 0.3, 0) sits 0.3 above Bip01.
    /// </summary>
    private static Transform AddNode(Transform parent, string name, Vector3 localPos)
    {
        Transform tf = new GameObject(name).transform;
        tf.parent = parent;
        tf.localPosition = localPos;
        return tf;
    }

    private static void AddClip(Animation anim, string name, float length, WrapMode wrapMode)
    {
        // Each clip is registered under its own name, so the Animation finds it by that name.
        anim.AddClip(new AnimationClip { name = name, length = length, wrapMode = wrapMode }, name);
    }
}
