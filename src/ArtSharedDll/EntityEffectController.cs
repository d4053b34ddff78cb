/*
 * Places one spawned effect instance as its info says: Play puts it under a resolved bone, or the
 * fallback parent, at a local offset, or places it under the world root at the bone's transformed
 * offset, then applies the chosen mirror. Update advances the base timer unless paused, and Stop
 * hands the instance back to the resource manager under its resPath. Bones whose names contain " L
 * " or " R " are swapped for a node from AvatarAppearance.AddGetIntermediateNode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    // 实体特效：挂在骨骼上或放在世界中，生命周期结束后交还资源管理器
    public class EntityEffectController : EffectControllerBase
    {
        private static readonly Quaternion sTurnY180 = Quaternion.Euler(0f, 180f, 0f);

        EntityEffectInfo mInfo;
        GameObject mInstance;
        Transform mFallbackParent;
        Dictionary<string, Transform> mBones;
        bool mNeedMirror;
        bool mPaused = false;

        public EntityEffectController(EntityEffectInfo info, GameObject instance, Transform fallbackParent, Dictionary<string, Transform> bones, bool needMirror)
            : base(info.maxDuration)
        {
            mInfo = info;
            mInstance = instance;
            mFallbackParent = fallbackParent;
            mBones = bones;
            mNeedMirror = needMirror;
        }

        public override void Play()
        {
            Transform parent = GetParent();
            Transform tf = mInstance.transform;
            // Assigning transform.parent keeps world scale in Unity, so localScale can change; it
            // is saved here and restored after parenting.
            Vector3 scale = tf.localScale;
            if (mInfo.placeInWorld)
            {
                // 世界坐标系：旋转偏移为世界下的绝对值
                tf.parent = AvatarAppearance.SkillSystemWorldRootNode;
                // The offset is in the bone's local space, turned into a world point, e.g. (0, 0,
                // 1) on a bone facing +X lands one unit along +X.
                tf.position = parent.TransformPoint(mInfo.offsetPos);
                tf.rotation = Quaternion.Euler(mInfo.eulerAngle);
            }
            else
            {
                tf.parent = parent;
                tf.localPosition = mInfo.offsetPos;
                tf.localRotation = Quaternion.Euler(mInfo.eulerAngle);
            }
            tf.localScale = scale;

            if (!mNeedMirror) return;
            if (mInfo.mirrorType == EntityEffectInfo.EntityEffectMirrorType.Rotate180)
                tf.rotation = sTurnY180 * tf.rotation;
            else if (mInfo.mirrorType == EntityEffectInfo.EntityEffectMirrorType.ShaderMirror)
                tf.localScale = scale.SetX(-scale.x);
        }

        private Transform GetParent()
        {
            Transform bone = null;
            // The fallback parent is used when there is no bone map, no bone name, or a name not
            // in the map.
            if (mBones == null || string.IsNullOrEmpty(mInfo.parentBone) || !mBones.TryGetValue(mInfo.parentBone, out bone))
                return mFallbackParent;
            // The left test runs first, so a name containing both " L " and " R " goes the left
            // way.
            if (BoneSpecChecker.IsSwappedLeftBoneName(bone.name))
                return AvatarAppearance.AddGetIntermediateNode(bone, mBones, true, mNeedMirror);
            if (BoneSpecChecker.IsSwappedRightBoneName(bone.name))
                return AvatarAppearance.AddGetIntermediateNode(bone, mBones, false, mNeedMirror);
            return bone;
        }

        public override void Stop()
        {
            ResourceManagerHolder.Instance.ReclaimEffectInstance(mInfo.resPath, mInstance);
        }

        public override void Pause()
        {
            mPaused = true;
        }

        public override void Resume()
        {
            mPaused = false;
        }

        public override bool Update(float dt)
        {
            // While paused the timer stays still and false is returned.
            if (mPaused) return false;
            return UpdateTime(dt);
        }
    }
}
