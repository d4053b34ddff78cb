/*
 * Mirrors an animated skeleton after animation runs each frame, using bone pairs and central bones
 * from a SkeletonMirrorData on the same object or passed to SetMirrorData. LateUpdate first finds
 * which bones the animation rewrote, then swaps and reflects paired bones and reflects central
 * bones in place across the chosen plane. Cached rotations and positions let it skip bones the
 * animation left alone, so a pose already mirrored is not reflected a second time.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorSkeleton : MonoBehaviour
{
    public enum MirrorType
    {
        MirrorX,
        MirrorY,
        MirrorZ,
    }

    /// <summary>
    /// Scratch values shared by all instances; each result is copied out before the next call
    /// overwrites it.
    /// </summary>
    private static Quaternion sTurnY180 = Quaternion.Euler(0f, 180f, 0f);
    private static Quaternion sQuatCache = Quaternion.identity;
    private static Vector3 sVec3Cache = Vector3.zero;

    #region data
    public MirrorType _mirrorType = MirrorType.MirrorZ;

    /// <summary>
    /// Both lists must be set by Awake or SetMirrorData before LateUpdate runs; they are the data
    /// component's own list instances.
    /// </summary>
    List<CentralBone> _CentralBones;
    List<SwappedBone> _swappedBones;
    #endregion

    #region serialize
    private void Awake()
    {
        SkeletonMirrorData smd = GetComponent<SkeletonMirrorData>();
        if (smd != null) SetMirrorData(smd);
    }

    public void SetMirrorData(SkeletonMirrorData data)
    {
        _CentralBones = data._CentralBones;
        _swappedBones = data._swappedBones;
    }
    #endregion

    #region update

    private void LateUpdate()
    {
        for (int i = 0; i < _swappedBones.Count; ++i)
        {
            SwappedBone b = _swappedBones[i];
            // A bone counts as unchanged only when both the built-in equality and the tight
            // per-component test match its cached value; a change in either bone of the pair
            // mirrors both.
            b.needMirror = 
                !(b.leftRot == b.left.localRotation && IsQuatEqualHQ(b.leftRot, b.left.localRotation, 0.000001f)) ||
                !(b.rightRot == b.right.localRotation && IsQuatEqualHQ(b.rightRot, b.right.localRotation, 0.000001f));
            // Caching before the swap matters: the swap below reads these copies, because the left
            // bone is overwritten before the right one is written.
            b.leftRot = b.left.localRotation;
            b.rightRot = b.right.localRotation;
        }
        for (int i = 0; i < _CentralBones.Count; ++i)
        {
            CentralBone b = _CentralBones[i];
            if (b == null) { continue; }
            b.needMirror =
                !(b.rot == b.bone.localRotation && IsQuatEqualHQ(b.rot, b.bone.localRotation, 0.000001f)) ||
                b.pos != b.bone.localPosition;
            b.rot = b.bone.localRotation;
            b.pos = b.bone.localPosition;
        }

        for (int i = 0; i < _swappedBones.Count; ++i)
        {
            SwappedBone b = _swappedBones[i];
            if (!b.needMirror) { continue; }
            // Only the first pair has its positions swapped and reflected too; the other pairs
            // exchange rotations only.
            if (i == 0)
            {
                Vector3 tempPos = b.left.localPosition;
                Vector3 rightPos = b.right.localPosition;
                b.left.localPosition = MirrorVec3(rightPos, _mirrorType);
                b.right.localPosition = MirrorVec3(tempPos, _mirrorType);
            }
            b.left.localRotation = MirrorQuat(b.rightRot, _mirrorType);
            b.right.localRotation = MirrorQuat(b.leftRot, _mirrorType);

            // The mirrored rotations become the cache, so next frame they compare equal unless the
            // animation writes the bones again.
            b.leftRot = b.left.localRotation;
            b.rightRot = b.right.localRotation;
        }
        for (int i = 0; i < _CentralBones.Count; ++i)
        {
            CentralBone b = _CentralBones[i];
            if (b == null) { continue; }
            if (!b.needMirror) { continue; }
            b.bone.localPosition = MirrorVec3(b.pos, _mirrorType);
            b.pos = b.bone.localPosition;

            b.bone.localRotation = MirrorQuat(b.rot, _mirrorType);
            b.rot = b.bone.localRotation;

            // The first central bone under MirrorZ also gets a 180° turn about Y; example:
            // position (1, 2, 3) mirrors to (1, 2, -3) and then becomes (-1, 2, 3).
            if (i == 0 && _mirrorType == MirrorType.MirrorZ)
            {
                sVec3Cache.Set(-b.pos.x, b.pos.y, -b.pos.z);
                b.bone.localPosition = sVec3Cache;
                b.pos = sVec3Cache;

                b.bone.localRotation = sTurnY180 * b.bone.localRotation;
                b.rot = b.bone.localRotation;
            }
        }
    }
    #endregion

    #region util

    /// <summary>
    /// Reflecting a rotation across a plane keeps w and the component on the plane's normal axis
    /// and negates the other two; MirrorX gives (x, -y, -z, w).
    /// </summary>
    private Quaternion MirrorQuat(Quaternion src, MirrorType mt)
    {
        if (mt == MirrorType.MirrorX)
            sQuatCache.Set(src.x, -src.y, -src.z, src.w);
        else if (mt == MirrorType.MirrorY)
            sQuatCache.Set(-src.x, src.y, -src.z, src.w);
        else
            sQuatCache.Set(-src.x, -src.y, src.z, src.w);
        return sQuatCache;
    }

    /// <summary>
    /// Negates the component on the mirror axis; any type other than X or Y mirrors Z.
    /// </summary>
    private Vector3 MirrorVec3(Vector3 src, MirrorType mt)
    {
        if (mt == MirrorType.MirrorX)
            sVec3Cache.Set(-src.x, src.y, src.z);
        else if (mt == MirrorType.MirrorY)
            sVec3Cache.Set(src.x, -src.y, src.z);
        else
            sVec3Cache.Set(src.x, src.y, -src.z);
        return sVec3Cache;
    }

    /// <summary>
    /// Compares each component directly against tolerance e, unlike the built-in equality.
    /// </summary>
    public static bool IsQuatEqualHQ(Quaternion a, Quaternion b, float e = 0.000001f)
    {
        if (Mathf.Abs(a.x - b.x) >= e) return false;
        if (Mathf.Abs(a.y - b.y) >= e) return false;
        if (Mathf.Abs(a.z - b.z) >= e) return false;
        if (Mathf.Abs(a.w - b.w) >= e) return false;
        return true;
    }
    #endregion
}
