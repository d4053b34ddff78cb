using System.Linq;
using ArtSharedDll;
using UnityEngine;
using UnityExtension;
using Xunit;

// Jobs 8 and 9: MirrorSkeleton over the bones SkeletonMirrorData lists, and the auto-ref (BoneSpecChecker) filling it.
// The hero's hands, its first swapped pair, sit at (-0.5, 0.3, 0) and (0.5, 0.3, 0).
public class SkeletonTests : SceneTest
{
    /// <summary>
    /// Turns on all three axes, so a sign error on any part of a mirrored rotation shows.
    /// </summary>
    static readonly Quaternion Q = Quaternion.Euler(30f, 40f, 50f);

    // the hero's root, hands, thighs, spine and head: the root moved to (1, 1, 2), the left ones, spine and head turned by Q
    static Transform[] Pose(AvatarAppearance hero)
    {
        Transform[] bones = new[] { "Bip01", "Bip01 L Hand", "Bip01 R Hand", "Bip01 L Thigh", "Bip01 R Thigh", "Bip01 Spine", "Bip01 Head" }.Select(n => hero.transform.FindInChildren(n)).ToArray();
        bones[0].localPosition = new Vector3(1f, 1f, 2f);
        foreach (int i in new[] { 1, 3, 5, 6 })
            bones[i].localRotation = Q;
        return bones;
    }

    // job 8: off (as Init leaves it), no change; with mirrorEnabled the next frame mirrors once (MirrorZ): the first
    // swapped pair trades mirrored positions, each side of every pair gets the other's mirrored rotation, the other
    // central bones get their own mirrored, the root is turned round y
    [Fact]
    public void MirrorsBonesWhileEnabled()
    {
        AvatarAppearance hero = StartPreview();
        Transform[] b = Pose(hero);
        // With mirroring off, a frame leaves the pose as set.
        EngineHost.RunFrame(0.1f);
        Assert.Equal(new Vector3(1f, 1f, 2f), b[0].localPosition);
        Assert.Equal(Q, b[1].localRotation);
        hero.mirrorEnabled = true;
        // Two frames still give a single mirroring. Mirroring again would bring the pose back, so
        // the second frame checks it is applied once.
        EngineHost.RunFrame(0.1f);
        EngineHost.RunFrame(0.1f);
        Assert.Equal(new Vector3(-1f, 1f, 2f), b[0].localPosition);
        Assert.Equal(Quaternion.Euler(0f, 180f, 0f), b[0].localRotation);
        // The left hand goes from -0.5 to 0.5, and the right the other way.
        Assert.Equal(new Vector3(0.5f, 0.3f, 0f), b[1].localPosition);
        Assert.Equal(new Vector3(-0.5f, 0.3f, 0f), b[2].localPosition);
        Quaternion m = new Quaternion(-Q.x, -Q.y, Q.z, Q.w);
        // Order: L Hand, R Hand, L Thigh, R Thigh, Spine, Head. The left bones had Q and the right
        // identity. After the trade, each left bone has identity and each right bone m; spine and
        // head keep their own, mirrored to m.
        Assert.Equal(new[] { Quaternion.identity, m, Quaternion.identity, m, m, m }, b.Skip(1).Select(t => t.localRotation));
    }

    // MirrorX and MirrorY flip that axis of the positions and keep that axis' part of the rotations; no root turn
    [Theory]
    [InlineData(MirrorSkeleton.MirrorType.MirrorX, "(-1.00, 1.00, 2.00) (-0.50, 0.30, 0.00)", 1f, -1f)]
    [InlineData(MirrorSkeleton.MirrorType.MirrorY, "(1.00, -1.00, 2.00) (0.50, -0.30, 0.00)", -1f, 1f)]
    public void MirrorsOnOtherPlanes(MirrorSkeleton.MirrorType type, string positions, float sx, float sy)
    {
        AvatarAppearance hero = StartPreview();
        Transform[] b = Pose(hero);
        hero.GetComponentInChildren<MirrorSkeleton>()._mirrorType = type;
        hero.mirrorEnabled = true;
        EngineHost.RunFrame(0.1f);
        Assert.Equal(positions, b[0].localPosition + " " + b[1].localPosition);
        Assert.Equal(Quaternion.identity, b[0].localRotation);
        // b[2] is the right hand, which takes the left hand's Q mirrored.
        Assert.Equal(new Quaternion(sx * Q.x, sy * Q.y, -Q.z, Q.w), b[2].localRotation);
    }

    // job 9: the example's Role Auto Ref finds the six dummies and lists the Bip01 bones, L/R pairs as swapped and the
    // rest central; run again, it logs nothing and lists them once
    [Fact]
    public void RoleAutoRefFillsMirrorData()
    {
        SkeletonMirrorData d = StartPreview().GetComponentInChildren<SkeletonMirrorData>();
        // An empty log means the preview model has every part the role needs.
        Assert.Equal("", CaptureLog(d.RoleAutoRef));
        Transform[] dummies = { d._dummyTop, d._dummyHit, d._dummyFabao, d._dummyLeftHand, d._dummyRightHand, d._dummyWeapon };
        Assert.Equal("dummy_top dummy_hit dummy_fabao dummy_left_hand dummy_right_hand dummy_weapon", string.Join(" ", dummies.Select(t => t.name)));
        Assert.Equal("Bip01, Bip01 Spine, Bip01 Head", string.Join(", ", d._CentralBones.Select(c => c.bone.name)));
        Assert.Equal("Bip01 L Hand|Bip01 R Hand, Bip01 L Thigh|Bip01 R Thigh", string.Join(", ", d._swappedBones.Select(s => s.left.name + "|" + s.right.name)));
    }

    // the parts missing for a magic weapon (dummy_top, dummy_hit) or a role (Bip01 and all six dummies) are errors, an
    // inactive one counts; a left bone without its right twin is an error and left out
    [Fact]
    public void AutoRefReportsMissingParts()
    {
        GameObject go = new GameObject("MW");
        Transform root = new GameObject("Bip01").transform, top = new GameObject("dummy_top").transform;
        root.parent = top.parent = go.transform;
        // Inactive, dummy_top is still found, so only dummy_hit is reported missing.
        top.gameObject.SetActive(false);
        foreach (string n in new[] { "Bip01 L Foot", "Bip01 L Hand", "Bip01 R Hand" })
            new GameObject(n).transform.parent = root;
        SkeletonMirrorData d = go.AddComponent<SkeletonMirrorData>();
        string twin = "Error: Bip01 L Foot has no right twin in MW\n";
        Assert.Equal("Error: MW lacks dummy_hit\n" + twin, CaptureLog(d.MagicWeaponAutoRef));
        // Bip01 and dummy_top exist, so a role lacks only the other five dummies.
        string role = string.Concat(new[] { "hit", "fabao", "left_hand", "right_hand", "weapon" }.Select(n => "Error: MW lacks dummy_" + n + "\n"));
        Assert.Equal(role + twin, CaptureLog(d.RoleAutoRef));
        Assert.Same(top, d._dummyTop);
        // The foot without a twin is left out; only the hand pair is listed.
        Assert.Equal("Bip01 L Hand", Assert.Single(d._swappedBones).left.name);
    }
}
