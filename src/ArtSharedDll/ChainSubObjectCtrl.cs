/*
 * Drives a missile that hops along a chain of target avatars in order, each hop following a
 * parabolic arc from the current point to the next target's hit part, or a straight line when the
 * angle is zero. The constructor places the missile at a bone offset, then either launches it at
 * once or leaves Update to count down the launch delay. DoLaunch computes the arc for each hop,
 * and UpdateMovement advances it and marks each reached target's HitTargetData as Wait.
 * UpdateAfterHitTimelines counts down each waiting target's hit delay and reports that target as
 * hit, after which DoHit gives the entry an after-hit timeline and world-space effect roots. The
 * controller reports Die once every reached entry has played out its after-hit timeline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;
using ArtSharedDll;

namespace ArtSharedDll
{
    public class ChainSubObjectCtrl : SubObjectCtrlBase
    {
        /// <summary>
        /// Per-target hit progress, kept at the same index as mTargetAvatarList. An entry moves
        /// from Init to Wait when the missile reaches that target, from Wait to Hited in DoHit, and
        /// from Hited to Dead once its after-hit timeline has no pending events and all its effects
        /// should be dead.
        /// </summary>
        internal class HitTargetData
        {
            internal enum State
            { 
                Init,
                Wait,
                Hited,
                Dead
            }
            /// <summary>
            /// Counts down while the entry is in Wait; the target is reported as hit once the value
            /// drops below zero.
            /// </summary>
            internal float delayBeforeHit;
            internal State state = State.Init;
            internal TimeLine timelineHit;
            /// <summary>
            /// Effect roots created by DoHit, under which the hit timeline spawns its effects;
            /// Dispose destroys them.
            /// </summary>
            internal List<Transform> effParent;
        }
        private MissileSubObjectInfo mInfo;
        private SubObjSpawnTimePos mSubTimePos;

        /// <summary>
        /// End point of the current hop. It is also the fallback destination for the next hop when
        /// that hop's avatar is null.
        /// </summary>
        Vector3 mDstPos;

        TimeLine mTimelineMain;
        List<HitTargetData> mHitTargetList;

        /// <summary>
        /// Multiplies dt while the launch delay counts down in Prepare. For example, a 0.5 delay at
        /// scale 2 with dt 0.1 launches on the third Update.
        /// </summary>
        float mTimeScaleBeforeLaunch;
        float mTimeLeftBeforeLaunch;
        /// <summary>
        /// Starts counting down only after the last target is reached. Once it is negative, Update
        /// stops moving the missile, so a negative delayAfterAllHit skips movement entirely.
        /// </summary>
        float mTimeAfterAllHit;

        #region move control
        float mMoveDuration = 0f;
        float mMoveTimePassed = 0f;
        float mMoveMaxHeight = 0;
        float mMoveVerticalAcc = 0;
        Vector3 mSrcPos;
        List<AvatarAppearance> mTargetAvatarList;
        /// <summary>
        /// Index of the target the missile is flying to. Entries past it in mHitTargetList are not
        /// examined by UpdateAfterHitTimelines.
        /// </summary>
        int mCurTargetIdx;
        AvatarAppearance CurTargetAvatar
        {
            // The constructor reads index 0 through this property, so at least one target is
            // required.
            get { return mTargetAvatarList[mCurTargetIdx]; }
        }

        /// <summary>
        /// Set when the last target is reached; from then on UpdateMovement only runs the post-hit
        /// countdown.
        /// </summary>
        bool mMoveEnd;
        #endregion

        bool mPause = false;

        #region ctor
        public ChainSubObjectCtrl(RuntimeSubObjInfo soInfo, AvatarAppearance srcAvatar, IEnumerable<AvatarAppearance> dstAvatar, Vector3 dstPos)
            : base(srcAvatar.mirrorEnabled, srcAvatar.gameObject.layer)
        {
            // Copies the targets, so the chain order is fixed at construction.
            mTargetAvatarList = new List<AvatarAppearance>(dstAvatar);
            mInfo = TypeCaster.TypeCastWithCheck<MissileSubObjectInfo>(soInfo.subObjInfo);
            mTimelineMain = new TimeLine(mInfo.mainFx, 1f);
            mHitTargetList = new List<HitTargetData>(mTargetAvatarList.Count);
            for (int i = 0; i < mTargetAvatarList.Count; i++)
            {
                mHitTargetList.Add(new HitTargetData() { delayBeforeHit = mInfo.delayBeforeHit });
            }
            mSubTimePos = soInfo.subObjTimePos;

            mGO.name = string.Format("SubObj_{0}_{1}", mInfo.SOType, mInfo.sortId);
            SetSrcPos(srcAvatar);
            // The first hop aims at the first target; dstPos is used only if that avatar is null.
            SetDstPos(CurTargetAvatar, dstPos);

            mTimeLeftBeforeLaunch = mSubTimePos.launchAfterCreation;
            mTimeScaleBeforeLaunch = soInfo.timeScaleBeforeLaunch;
            mTimeAfterAllHit = mInfo.delayAfterAllHit;
            // A zero delay launches immediately; otherwise Update counts the delay down before
            // launching.
            if (mTimeLeftBeforeLaunch == 0f)
                DoLaunch();
        }

        void SetSrcPos(AvatarAppearance srcAvatar)
        {
            Transform parent = srcAvatar.GetAttachNodeUnderBone(mSubTimePos.parentBone);
            if (parent == null)
                parent = srcAvatar.transform;
            // The missile is first positioned at the bone-relative offset. With placeInWorld it is
            // then moved under the world root, and because Unity keeps the world position when the
            // parent is reassigned, it stays where it spawned but no longer follows the bone.
            mGO.transform.parent = parent;
            mGO.transform.localPosition = mSubTimePos.offsetPos;
            mGO.transform.localRotation = Quaternion.identity;
            if (mSubTimePos.placeInWorld)
                mGO.transform.parent = AvatarAppearance.SkillSystemWorldRootNode;
        }
        void SetDstPos(AvatarAppearance dstAvatar, Vector3 dstPos)
        {
            mDstPos = (dstAvatar != null) ? dstAvatar.GetHitPartTransform(mInfo.hitTarget).position : dstPos;
            if (mSubTimePos.placeInWorld)
            {
                // Orientation is skipped when source and destination coincide, because a zero
                // forward vector has no direction.
                if ((mDstPos - mGO.transform.position).sqrMagnitude > 0)
                    mGO.transform.forward = GuessMisssileDir(mGO.transform.position, mDstPos, mInfo.speed, mInfo.angle);
            }
        }

        public override void Pause()
        {
            mPause = true;
            mTimelineMain.Pause(); 
            // Hit timelines exist only for entries that DoHit has reached, so null ones are
            // skipped.
            for (int i = 0; i < mHitTargetList.Count; ++i)
            {
                var hitData = mHitTargetList[i];
                var timeline = hitData != null ? hitData.timelineHit : null;
                if (timeline != null)
                    timeline.Pause();
            }
            mEffManager.Pause();
        }
        public override void Resume()
        {
            mPause = false;
            mTimelineMain.Resume();
            for (int i = 0; i < mHitTargetList.Count; ++i)
            {
                var hitData = mHitTargetList[i];
                var timeline = hitData != null ? hitData.timelineHit : null;
                if (timeline != null)
                    timeline.Resume();
            }
            mEffManager.Resume();
        }

        public override void Dispose()
        {
            mEffManager.Dispose();
            GameObject.Destroy(mGO);
            // After the main effects and the missile object are gone, every effect root that DoHit
            // created is destroyed.
            for (int i = 0; i < mHitTargetList.Count; ++i)
            {
                var hitData = mHitTargetList[i];
                if (hitData != null)
                {
                    hitData.timelineHit = null;
                    var effParent = hitData.effParent;
                    if (effParent != null)
                    {
                        for (int j = 0; j < effParent.Count; ++j)
                        {
                            GameObject.Destroy(effParent[j].gameObject);
                        }
                        effParent.Clear();
                    }
                }
            }
            mHitTargetList.Clear();
        }
        #endregion

        public override void DoHit(List<AvatarAppearance> targets)
        {
            HitTargetData hitData = null;
            // Only the first entry in Wait moves to Hited, so each call handles one reached
            // target, in chain order.
            for (int i = 0; i < mHitTargetList.Count; ++i)
            {
                hitData = mHitTargetList[i];
                if (hitData.state == HitTargetData.State.Wait)
                {
                    hitData.timelineHit = new TimeLine(mInfo.eventsAfterHit, 1f);
                    hitData.effParent = new List<Transform>();
                    hitData.state = HitTargetData.State.Hited;
                    break;
                }
            }
            if (hitData != null)
            {
                // With a target list, one effect root is placed at each target's hit-effect part;
                // without one, a single root is placed at the current destination. Each root sits
                // under the world root, faces world forward and shares the missile's layer.
                if (targets != null)
                {
                    for (int i = 0; i < targets.Count; i++)
                    {
                        Transform dummy = targets[i].GetHitPartTransform(mInfo.ConvertHitFxPosTypeToHitTarget());
                        GameObject effectRoot = new GameObject();
                        effectRoot.name = string.Format("hit {0}", targets[i].name);
                        effectRoot.transform.SetParentAndClearLocal(AvatarAppearance.SkillSystemWorldRootNode);
                        effectRoot.transform.position = dummy.position;
                        effectRoot.transform.forward = Vector3.forward;
                        effectRoot.SetLayer(mGO.layer);
                        hitData.effParent.Add(effectRoot.transform);
                    }
                }
                else
                {
                    GameObject effectRoot = new GameObject();
                    effectRoot.name = "AfterHitEffectParentNode";
                    effectRoot.transform.SetParentAndClearLocal(AvatarAppearance.SkillSystemWorldRootNode);
                    effectRoot.transform.position = mDstPos;
                    effectRoot.transform.forward = Vector3.forward;
                    effectRoot.SetLayer(mGO.layer);
                    hitData.effParent.Add(effectRoot.transform);
                }
            }
        }

        // 根据子弹发射时的抛物线确定子弹初始姿态， Ajust the direction of the missile to make it fit the parabola computed via the given src, dst, speed and angle
        Vector3 GuessMisssileDir(Vector3 srcPos, Vector3 dstPos, float speed, float angle)
        {
            // Samples the arc 0.02 s after launch and aims along that first step. Example: src
            // (0,0,0), dst (10,0,0), speed 5 and angle 45 give duration 2, maxHeight 5 and
            // verticalAcc 10, so the sample is (0.1, 0.198, 0).
            if (angle > 0f)
            {
                float duration;
                float maxHeight;
                float verticalAcc;
                ComputeParabolaParameter(srcPos, dstPos, speed, angle, out duration, out maxHeight, out verticalAcc);

                Vector3 nextStep = ComputeParabolaPos(srcPos, dstPos, 0.02f, duration, maxHeight, verticalAcc);
                return nextStep - srcPos;
            }
            else
                return dstPos - srcPos;
        }

        /// <summary>
        /// Duration is the horizontal distance divided by speed, and the apex height is half the
        /// full 3D distance times tan(angle). Setting verticalAcc = 8·maxHeight/duration² makes the
        /// height offset zero at both ends: with duration 2 and maxHeight 5 it is 10, and 5 −
        /// 0.5·10·1² = 0. A non-positive speed is logged and replaced by 5.
        /// </summary>
        static void ComputeParabolaParameter(Vector3 srcPos, Vector3 dstPos, float speed, float angle,
            out float duration, out float maxHeight, out float verticalAcc)
        {
            Vector3 srcPosFlat = srcPos;
            srcPosFlat.y = 0f;
            Vector3 dstPosFlat = dstPos;
            dstPosFlat.y = 0f;

            float disFlat = Vector3.Distance(srcPosFlat, dstPosFlat);
            if (speed > 0f)
                duration = disFlat / speed;
            else
            {
                float defaultSpeed = 5f;
                LogWrapper.LogError(string.Format("missile speed is {0}, use {1} instead", speed, defaultSpeed));
                duration = disFlat / defaultSpeed;
            }

            maxHeight = 0;
            if (angle > 0f)
                maxHeight = Vector3.Distance(srcPos, dstPos) * 0.5f * Mathf.Tan(Mathf.Deg2Rad * angle);
            verticalAcc = 8 * maxHeight / (duration * duration);
        }
        static Vector3 ComputeParabolaPos(Vector3 srcPos, Vector3 dstPos, float time, float duration, float maxHeight, float verticalAcc)
        {
            // Vector3.Lerp clamps its fraction to 0..1, so past the duration the horizontal
            // position stays at dstPos.
            Vector3 pos = Vector3.Lerp(srcPos, dstPos, time / duration);

            if (maxHeight > 0f)
            {
                // Height follows a downward parabola centred on half the duration, peaking at
                // maxHeight.
                float timeFromApex = time - 0.5f * duration;
                float h = maxHeight - 0.5f * verticalAcc * timeFromApex * timeFromApex;
                pos.y = pos.y + h;
            }
            return pos;
        }

        #region update

        public void DoLaunch()
        {
            // Reparenting to the world root keeps the world position, so every hop starts from
            // wherever the missile currently is.
            mGO.transform.parent = AvatarAppearance.SkillSystemWorldRootNode;
            mStatus = Status.Launched;
            mMoveTimePassed = 0f;
            mSrcPos = mGO.transform.position;
            ComputeParabolaParameter(mSrcPos, mDstPos, mInfo.speed, mInfo.angle, out mMoveDuration, out mMoveMaxHeight, out mMoveVerticalAcc);
        }

        bool UpdateMovement(float dt)
        {
            UpdateTimeline(mTimelineMain, dt, mEffectParent);
            mMoveTimePassed += dt;
            // A hop ends when its time runs out or the missile is within missileLength of the
            // destination; comparing squared lengths avoids a square root.
            if (mMoveTimePassed >= mMoveDuration ||
                (mGO.transform.position - mDstPos).sqrMagnitude < (mInfo.missileLength * mInfo.missileLength))
            {
                // After the last hop, each call only counts down mTimeAfterAllHit. It returns true
                // once the value goes negative, which tells Update to dispose the main effects.
                if(mMoveEnd)
                {
                    mTimeAfterAllHit -= dt;
                    return mTimeAfterAllHit < 0f;
                }
                else
                {
                    Vector3 dir = mDstPos - mGO.transform.position;
                    mGO.transform.position = mDstPos;
                    mGO.transform.forward = dir;
                    // Marks the reached target as waiting out its hit delay, which
                    // UpdateAfterHitTimelines then counts down.
                    if(mHitTargetList[mCurTargetIdx].state == HitTargetData.State.Init)
                    {
                        mHitTargetList[mCurTargetIdx].state = HitTargetData.State.Wait;
                    }
                    if (mCurTargetIdx + 1 < mTargetAvatarList.Count)
                    {
                        ++mCurTargetIdx;
                        // The next hop aims at the next target, falling back to the current
                        // destination if that avatar is null, and DoLaunch restarts the arc from
                        // the current position.
                        SetDstPos(CurTargetAvatar, mDstPos);
                        DoLaunch();
                    }
                    else
                    {
                        mMoveEnd = true;
                    }
                    return false;
                }
            }
            else
            {
                Vector3 newPos = ComputeParabolaPos(mSrcPos, mDstPos, mMoveTimePassed, mMoveDuration, mMoveMaxHeight, mMoveVerticalAcc);
                Vector3 dir = newPos - mGO.transform.position;
                mGO.transform.position = newPos;
                mGO.transform.forward = dir;
                return false;
            }
        }

        List<AvatarAppearance> UpdateAfterHitTimelines(float dt, out UpdateResult ures)
        {
            List<AvatarAppearance> hittedTargets = null;
            ures = UpdateResult.Continue;
            bool anyTimelineActive = false;
            // Only targets already reached, plus the one being flown to, are examined. The current
            // target stays Init, and therefore counts as active, until it is reached.
            for (int i = 0; i <= mCurTargetIdx; ++i)
            {
                var data = mHitTargetList[i];
                if (data.state != HitTargetData.State.Dead) anyTimelineActive = true;
                switch (data.state)
                {
                    case HitTargetData.State.Init:
                        break;
                    case HitTargetData.State.Wait:
                        data.delayBeforeHit -= dt;
                        // Once its delay has expired, the target is reported again on every call
                        // until DoHit moves the entry to Hited.
                        if(data.delayBeforeHit < 0f)
                        {
                            hittedTargets = new List<AvatarAppearance>() { mTargetAvatarList[i] };
                            ures = UpdateResult.Hit;
                        }
                        break;
                    case HitTargetData.State.Hited:
                        TimeLine tlHit = data.timelineHit;
                        if (!tlHit.HaveUntriggeredEvent() && tlHit.IsAllEffectShouldBeDead())
                        {
                            data.state = HitTargetData.State.Dead;
                        }
                        else
                        {
                            UpdateTimeline(tlHit, dt, data.effParent);
                        }
                        break;
                    case HitTargetData.State.Dead:
                    default:
                        break;
                }
            }
            // Die is reported only when no hit is reported and every examined entry is Dead.
            if (ures != UpdateResult.Hit && !anyTimelineActive)
                ures = UpdateResult.Die;
            return hittedTargets;
        }
        public override List<AvatarAppearance> Update(float dt, out UpdateResult ures)
        {
            // While paused nothing advances, including the effect manager and the launch
            // countdown.
            if (mPause)
            {
                ures = UpdateResult.Continue;
                return null;
            }
            mEffManager.Update(dt);
            ures = UpdateResult.Continue;

            if (mStatus == Status.Prepare)
            {
                UpdateTimeline(mTimelineMain, dt, mEffectParent);
                mTimeLeftBeforeLaunch -= dt * mTimeScaleBeforeLaunch;
                if (mTimeLeftBeforeLaunch <= 0f)
                    DoLaunch();
                ures = UpdateResult.Continue;
                return null;
            }
            else
            {
                //main movement and fx
                if (mTimeAfterAllHit >= 0f)
                {
                    // A true result disposes the main effects only once, because the countdown is
                    // negative afterwards and this branch is no longer entered.
                    if (UpdateMovement(dt))
                    {
                        mEffectParent.Clear();
                        mEffManager.Dispose();
                    }
                }

                //hit fx
                return UpdateAfterHitTimelines(dt, out ures);
            }
        }
        #endregion
    }
}
