/*
 * Effect controllers that a caller plays and then ticks through Update(dt), which returns true
 * once the effect has finished. The base class keeps a lifetime and an elapsed time for
 * subclasses. One subclass scales a transform in three timed phases (grow, hold, shrink back) and
 * records in a shared static dictionary which controller is driving each transform. The other
 * plays an animation clip on the main camera's Animation component and finishes when that
 * component stops playing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ArtSharedDll
{
    public abstract class EffectControllerBase
    {
        protected float mLifetime;
        protected float mElapsedTime;

        public abstract void Play();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();

        public abstract bool Update(float dt);

        public EffectControllerBase(float lifetime)
        {
            mLifetime = lifetime;
            mElapsedTime = 0f;
        }

        /// <summary>
        /// Adds dt and reports expiry. With lifetime 5, 4.9 elapsed and dt 0.2, this returns true.
        /// </summary>
        protected bool UpdateTime(float dt)
        {
            mElapsedTime += dt;
            return !HaveTimeLeft();
        }

        /// <summary>
        /// The comparison is strict, so elapsed time equal to the lifetime counts as no time left.
        /// </summary>
        public bool HaveTimeLeft()
        {
            return mElapsedTime < mLifetime;
        }
    }

    /// <summary>
    /// Grows, holds, then shrinks mParent's localScale. ControllerDic maps each transform to the
    /// controller currently driving it.
    /// </summary>
    public class AvatarCtrlEffectController : EffectControllerBase
    {
        AvatarCtrlEffectInfo mInfo;
        Transform mParent;

        /// <summary>
        /// 动画播放循环开始时 原始的尺寸
        /// </summary>
        private Vector3 originScale = Vector3.one;

        /// <summary>
        /// 每帧更新尺寸
        /// </summary>
        private Vector3 curScale = Vector3.one;

        private float scaleAccumulate = 0;

        private float timeAccumulate = 0;

        private bool IsPause = false;
        private bool IsStop = false;
        private bool IsPlaying = false;




        /// <summary>
        /// Captures the current scale both as the value to restore and as the base for phase one.
        /// EffectFactory may replace originScale afterwards through SetOriginScale.
        /// </summary>
        public AvatarCtrlEffectController(AvatarCtrlEffectInfo info, Transform parent)
            : base(info.maxDuration)
        {
            mInfo = info;
            mParent = parent;
            originScale = mParent.localScale;
            //用于恢复原始大小的信息
            curScale = mParent.localScale;

            IsStop = false;
        }

        public override void Play()
        {
            IsStop = false;
            IsPause = false;

            IsPlaying = true;
            Terminal = false;

        }

        /// <summary>
        /// Restores the original scale at once. The next Update removes the entry for mParent from
        /// ControllerDic and reports finished.
        /// </summary>
        public override void Stop()
        {
            IsStop = true;
            IsPlaying = false;
            mParent.localScale = originScale;
        }

        public override void Pause()
        {
            IsPause = true;
        }

        public override void Resume()
        {
            IsPause = false;
        }

        public override bool Update(float dt)
        {
            //等待执行
            if (IsPause)
            {
                // While paused no time advances, and the effect is not reported finished.
                return false;
            }
            //停止执行
            if (IsStop)
            {
                ControllerDic.Remove(mParent);
                return true;
            }

            //已经播放完了。
            if (Terminal)
            {
                // Terminal is set when a newer controller takes over the same transform. This one
                // ends without touching the scale and leaves it to the newcomer.
                return true;
            }
            //第一阶段，播放放大
            if (timeAccumulate < mInfo.firstTime)
            {
                // Adds scaleRatio to each axis in total across firstTime. With firstTime 2 and
                // scaleRatio 2, each frame adds dt, so a scale of 1 reaches about 3.
                scaleAccumulate += dt * (1 / mInfo.firstTime) * mInfo.scaleRatio;
                mParent.localScale = curScale + new Vector3(scaleAccumulate, scaleAccumulate, scaleAccumulate);

            }
            //第二阶段 保持现在的状态不变。
            if (timeAccumulate >= mInfo.firstTime && timeAccumulate < (mInfo.firstTime + mInfo.secondTime))
            {
                // While holding, the scale reached is captured as the starting point for phase
                // three and the accumulator is reset.
                curScale = mParent.localScale;
                scaleAccumulate = 0;
            }
            //播放第三阶段  放大效果要逐渐消失
            if (timeAccumulate >= (mInfo.firstTime + mInfo.secondTime) && timeAccumulate < (mInfo.firstTime + mInfo.secondTime + mInfo.thirdTime))
            {
                // Shrinks all axes by the X-axis gap (curScale.x - originScale.x) spread over
                // thirdTime. Going from 3 to 1 over thirdTime 2 removes 1 per second.
                scaleAccumulate += dt * (1 / mInfo.thirdTime) * (curScale.x - originScale.x);
                mParent.localScale = curScale - new Vector3(scaleAccumulate, scaleAccumulate, scaleAccumulate);

            }

            if (timeAccumulate >= (mInfo.firstTime + mInfo.secondTime + mInfo.thirdTime))
            {
                // Snaps to the exact original scale, dropping any drift left by the per-frame
                // steps.
                mParent.localScale = originScale;
                IsPlaying = false;

                return true;
            }

            // Time advances only after the phase checks, so each frame's phase is decided by the
            // time reached before that frame.
            timeAccumulate += dt;

            return false;
        }

        /// <summary>
        /// 记录一次动画播放是否完成
        /// </summary>
        public bool Terminal { get; set; }

        /// <summary>
        /// 记录所有动画播放的对象
        /// </summary>
        public static Dictionary<Transform, AvatarCtrlEffectController> ControllerDic = new Dictionary<Transform, AvatarCtrlEffectController>();

        /// <summary>
        /// 设置原始尺寸
        /// </summary>
        public void SetOriginScale(Vector3 scaleVec)
        {
            originScale = scaleVec;
        }

        /// <summary>
        /// 读取原始尺寸
        /// </summary>
        public Vector3 GetOriginScale()
        {
            return originScale;
        }
    }

    /// <summary>
    /// Camera shake driven by an animation clip. Completion follows the camera Animation's playing
    /// state rather than the lifetime.
    /// </summary>
    public class ShakeEffectController : EffectControllerBase
    {
        ShakeEffectInfo mInfo;

        Animation mAnimationComp;
        AnimationState mAnimationState;

        public ShakeEffectController(ShakeEffectInfo info)
            : base(info.maxDuration)
        {
            mInfo = info;
            mAnimationComp = Camera.main.GetComponent<Animation>();
            // The clip is looked up by the asset's name and added under that same name if it is
            // missing, so the state lookup below finds it.
            AnimationClip clip = mAnimationComp.GetClip(mInfo.animationRes.name);
            if (clip == null)
            {
                mAnimationComp.AddClip(mInfo.animationRes, mInfo.animationRes.name);
            }
            mAnimationState = mAnimationComp[mInfo.animationRes.name];
        }

        public override void Play()
        {
			// Stops every clip on the camera first, so a new shake replaces any shake already
			// running.
			mAnimationComp.Stop();
            mAnimationComp.Play(mInfo.animationRes.name);
        }

        public override void Stop()
        {
            mAnimationComp.Stop(mInfo.animationRes.name);
        }

        public override void Pause()
        {
            // Pausing freezes the clip at speed 0. Resume always sets the speed to 1, not to any
            // earlier value.
            mAnimationState.speed = 0f;
        }

        public override void Resume()
        {
            mAnimationState.speed = 1f;
        }

        public override bool Update(float dt)
        {
            // The effect is finished once the component is playing nothing. dt is not used.
            if (mAnimationComp.isPlaying)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
