/*
 * Checks a skeleton's node names and fills a SkeletonMirrorData from them. It logs each required
 * part that is missing (the role list or the shorter magic weapon list), stores the dummy nodes
 * found by exact name, then walks the tree under Bip01 to sort Bip01 bones into central bones and
 * left and right pairs. Both bone lists are cleared first, so a rerun replaces them, and without
 * Bip01 they stay empty.
 */
using UnityEngine;
using ArtSharedDll;

// 骨骼规范检查（3ds Max Biped 命名）并自动填写 SkeletonMirrorData 的引用
public static class BoneSpecChecker
{
    public const string RootBoneName = "Bip01";
    public const string DummyTop = "dummy_top";
    public const string DummyHit = "dummy_hit";
    public const string DummyFabao = "dummy_fabao";
    public const string DummyLeftHand = "dummy_left_hand";
    public const string DummyRightHand = "dummy_right_hand";
    public const string DummyWeapon = "dummy_weapon";

    private static readonly string[] sRoleParts = { RootBoneName, DummyTop, DummyHit, DummyFabao, DummyLeftHand, DummyRightHand, DummyWeapon };
    private static readonly string[] sMagicWeaponParts = { DummyTop, DummyHit };

    public static bool IsSwappedLeftBoneName(string name)
    {
        // The spaces matter: "Bip01 L Hand" matches, "Bip01 Left" does not.
        return name.Contains(" L ");
    }

    public static bool IsSwappedRightBoneName(string name)
    {
        return name.Contains(" R ");
    }

    public static void CheckAndAutoRef(SkeletonMirrorData data, bool isRole)
    {
        // Inactive nodes are included, and so is the data's own node.
        Transform[] nodes = data.GetComponentsInChildren<Transform>(true);
        string[] parts = isRole ? sRoleParts : sMagicWeaponParts;
        for (int i = 0; i < parts.Length; ++i)
        {
            if (Find(nodes, parts[i]) == null)
                LogWrapper.LogError(string.Format("{0} lacks {1}", data.name, parts[i]));
        }

        // Find takes the first match in the array, so a duplicated name keeps its first node; a
        // missing dummy becomes null, logged only if it is in the checked list.
        data._dummyTop = Find(nodes, DummyTop);
        data._dummyHit = Find(nodes, DummyHit);
        data._dummyFabao = Find(nodes, DummyFabao);
        data._dummyLeftHand = Find(nodes, DummyLeftHand);
        data._dummyRightHand = Find(nodes, DummyRightHand);
        data._dummyWeapon = Find(nodes, DummyWeapon);

        data._CentralBones.Clear();
        data._swappedBones.Clear();
        Transform root = Find(nodes, RootBoneName);
        if (root == null) return;

        Transform[] bones = root.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < bones.Length; ++i)
        {
            Transform bone = bones[i];
            // Right bones are skipped here because each is reached as a left bone's twin, and
            // names not starting with Bip01, like the dummy_* nodes, are skipped. E.g. "Bip01
            // Spine" becomes central and "Bip01 L Hand" pairs with "Bip01 R Hand".
            if (!bone.name.StartsWith(RootBoneName) || IsSwappedRightBoneName(bone.name)) continue;
            if (!IsSwappedLeftBoneName(bone.name))
            {
                data._CentralBones.Add(new CentralBone { bone = bone });
                continue;
            }
            // Replace changes every " L " in the name to " R ".
            Transform twin = Find(bones, bone.name.Replace(" L ", " R "));
            if (twin == null) LogWrapper.LogError(string.Format("{0} has no right twin in {1}", bone.name, data.name));
            else data._swappedBones.Add(new SwappedBone { left = bone, right = twin });
        }
    }

    private static Transform Find(Transform[] nodes, string name)
    {
        for (int i = 0; i < nodes.Length; ++i)
        {
            if (nodes[i].name == name) return nodes[i];
        }
        return null;
    }
}
