/*
 * Plays one action of a combined animation on an avatar. It scales the Unity AnimationState's
 * speed, and on each Update fires the clip's effect events through the avatar and returns
 * sub-object events from an optional second timeline. Both timelines run at the animation's speed,
 * and a looping clip rewinds them once the effect timeline passes the raw clip length. IsFinished
 * and IsAnimationAndEventsFinished never report a looping clip as done, so a looping state ends
 * only when Dispose is called.
 */
using System.Collections.Generic;
using UnityEngine;
using ArtSharedDll;

namespace ArtSharedDll
{
    /// <summary>
    /// 有限状态机中每个状态的抽象. 一个 CombinedAnimationState  对应 CombinedAnimationInfo 中的一个 action
    /// </summary>
    public class CombinedAnimationState // 对应组合动作中一个动作的播放
    {
        public string ClipName { get { return mClip.animName; } }
        public float AnimLength { get { return mAnimState.length; } }   // AnimationState.length 会根据 speed 缩放

        AnimationState mAnimState;
        CombinedAnimationClip mClip;

        TimeLine mEffectTimeLine;           // 当前动画绑定的特效
        TimeLine mExtraSOTimeLine;          // 当前动画绑定的额外子弹道技能

        float mSpeed;
        float mAnimNormalLength;    // 原始动作长度
        WrapMode mAnimWrapMode;     // 动作播放形式（Loop）
        AvatarAppearance mParentAvatar;
        bool mHasReseted = false;

        public CombinedAnimationState(AvatarAppearance parentAvatar, AnimationState state, CombinedAnimationClip c, VisualSkillInfo visualSkill, float maxLen = float.MaxValue, float forceLen = -1)
        {
            mParentAvatar = parentAvatar;
            mAnimState = state;
            mClip = c;

            if (mAnimState != null)
            {
                // Speed is the clip speed times a stretch factor: forceLen fits the animation into
                // that length, while maxLen only speeds it up when the clip is longer. Example:
                // length 2, maxLen 1 and clip speed 1 give speed 2; length 2 with forceLen 4 gives
                // 0.5.
                mSpeed = c.speed * ((forceLen > 0) ? (mAnimState.length / forceLen) : (maxLen < mAnimState.length ? (mAnimState.length / maxLen) : 1));
                // set speed
                mAnimState.speed = mSpeed;
                mAnimNormalLength = mAnimState.length;
                mAnimWrapMode = mAnimState.wrapMode;
            }
            else
            {
                // Without a raw state the action falls back to speed 1, a length of 1 and
                // non-looping playback.
                mSpeed = 1;
                mAnimNormalLength = 1;
                mAnimWrapMode = WrapMode.Once;

                LogWrapper.LogError(string.Format("{0} raw animation state is null", c.rawClipName));
            }

            if(mSpeed <= 0)
                LogWrapper.LogError(string.Format("{0} combined animation speed is <= 0", c.animName));

            // 获取进入这个动作时当前绑定的特效列表
            mEffectTimeLine = new TimeLine(c.events, mSpeed);
            // The extra sub-object timeline exists only when a visual skill is supplied; HasSkill
            // reports whether it does.
            if (visualSkill != null) // always be null on client for now
            {
                RuntimeSubObjContainer subObjectContainer = new RuntimeSubObjContainer(visualSkill, c);
                mExtraSOTimeLine = new TimeLine(subObjectContainer, mSpeed);
            }
        }

        /// <summary>
        /// 动画 Update 逻辑
        /// </summary>
        public List<TimeLineEvent> Update(float dt) 
        {
            // A disposed state triggers nothing further.
            if (mDisposed) return null;
            if (mAnimWrapMode == WrapMode.Loop)
            {
                // ＞＞hack原本对循环动画的支持，参考TimeLine->CheckTrigger 中类似代码的解释
                if (mEffectTimeLine.GetTime() >= 1f * mAnimNormalLength) // 动作持续时间 = 动画时长
                {
                    // Rewinds both timelines to the animation's position within its current loop,
                    // so their events fire again; for example, time 5.3 with length 2 rewinds to
                    // 1.3. mHasReseted then stays set and is passed to every later CheckTrigger.
                    float timeLeft = mAnimState.time % mAnimState.length;
                    mEffectTimeLine.Reset(timeLeft);
                    if (mExtraSOTimeLine != null)
                        mExtraSOTimeLine.Reset(timeLeft);
                    mHasReseted = true;
                }
            }

            // 检查特效是否触发
            mParentAvatar.CreateEffect(mEffectTimeLine.CheckTrigger(dt, mHasReseted)); // 触发特例的播放

            // @hack: 技能子弹道和Effect Loop动画貌似都没用到，不需要对SubObjectLoopAnim去做什么处理
            // 检查子弹道技能是否触发
            return (mExtraSOTimeLine == null) ? null : mExtraSOTimeLine.CheckTrigger(dt, mHasReseted);
        }

        public bool IsFinished()
        {
            if (mDisposed) return true;
            if (mAnimWrapMode == WrapMode.Loop) // 如果是Loop只需要考虑动画播放,当下一次移除时,会根据skilliEntry.mEffectLife手动去影响此动画生命周期
                return false;
            // A missing state counts as finished immediately. Otherwise the action is finished
            // when the animation time reaches the stored raw length.
            if (mAnimState == null || mAnimState.time >= mAnimNormalLength)
                return true;
            return false;
        }

        public bool IsAnimationAndEventsFinished()
        {
            if (mDisposed) return true;
            if (mAnimWrapMode == WrapMode.Loop) // 如果是Loop只需要考虑动画播放,当下一次移除时,会根据skilliEntry.mEffectLife手动去影响此动画生命周期
                return false;
            if (mAnimState == null || mAnimState.time >= mAnimNormalLength)
            {
                // Once the animation is over, any pending effect or sub-object event still keeps
                // the state alive.
                if (mEffectTimeLine.HaveUntriggeredEvent())
                    return false;
                if (mExtraSOTimeLine != null && mExtraSOTimeLine.HaveUntriggeredEvent())
                    return false;
                return true;
            }
            return false;
        }

        public bool HasSkill()
        {
            return mExtraSOTimeLine != null;
        }

        public void Pause()
        {
            mEffectTimeLine.Pause();
            if (mExtraSOTimeLine != null)
                mExtraSOTimeLine.Pause();
            // Pausing sets the animation speed to zero; Resume restores the computed speed, not
            // the clip's speed.
            if (mAnimState != null)
                mAnimState.speed = 0;
        }

        public void Resume()
        {
            mEffectTimeLine.Resume();
            if (mExtraSOTimeLine != null)
                mExtraSOTimeLine.Resume();
            if (mAnimState != null)
                mAnimState.speed = mSpeed;
        }

        private bool mDisposed = false;
        public void Dispose()
        {
            // Only sets a flag: afterwards Update returns null and both finish checks report true.
            mDisposed = true;
        }
    }
}
