/*
 * Drives a missile that flies in a straight line along world x for attackLengthOnMultipleTarget
 * units, with the direction reversed for a mirrored caster. Each target is reported as hit when
 * the missile's travel time reaches that target's horizontal distance. The constructor places the
 * missile at a bone offset and either launches at once or leaves Update to count down the delay;
 * DoLaunch fixes the path and every target's hit time. While the missile is Launched,
 * UpdateMovement moves it and hands out hits; when travel ends, any remaining targets are reported
 * together and the status becomes HitConfirmed. DoHit creates an after-hit timeline with effect
 * roots for each reported batch, and the controller reports Die once every such timeline has
 * finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;
using ArtSharedDll;

namespace ArtSharedDll
{
    public class TrackSubObjectCtrl : SubObjectCtrlBase
    {
        /// <summary>
        /// A target paired with the travel time at which it counts as hit; DoLaunch fills in the
        /// time.
        /// </summary>
        private class HitTimeTarget
        {
            public float time;
            public AvatarAppearance target;
            public HitTimeTarget(float t, AvatarAppearance tar)
            {
                time = t;
                target = tar;
            }
        }

        private MissileSubObjectInfo mInfo;
        private SubObjSpawnTimePos mSubTimePos;
        private TimeLine mMainFXTimeline;

        // 弹道和命中
        float mTimeScaleBeforeLaunch;
        float mTimeLeftBeforeLaunch;
        float mMoveDuration;
        float mMoveTimePassed;
        Vector3 mSrcPos;
        Vector3 mDstPos;

        /// <summary>
        /// Targets not yet reported; UpdateMovement removes each one as it is hit.
        /// </summary>
        LinkedList<HitTimeTarget> mHitTarget = new LinkedList<HitTimeTarget>();
        /// <summary>
        /// One after-hit timeline per DoHit call, mapped to the effect roots its effects spawn
        /// under.
        /// </summary>
        Dictionary<TimeLine, List<Transform>> mHitEffectTargets = new Dictionary<TimeLine, List<Transform>>();

        bool mPause = false;

        #region ctor
        public TrackSubObjectCtrl(
            RuntimeSubObjInfo soInfo,
            AvatarAppearance srcAvatar,
            List<AvatarAppearance> dstAvatars)
            : base(srcAvatar.mirrorEnabled, srcAvatar.gameObject.layer)
        {
            mInfo = TypeCaster.TypeCastWithCheck<MissileSubObjectInfo>(soInfo.subObjInfo);
            mSubTimePos = soInfo.subObjTimePos;
            mTimeLeftBeforeLaunch = mSubTimePos.launchAfterCreation;
            mTimeScaleBeforeLaunch = soInfo.timeScaleBeforeLaunch;
            mMainFXTimeline = new TimeLine(mInfo.mainFx, 1f);

            mGO.name = string.Format("SubObj_{0}_{1}", mInfo.SOType, mInfo.sortId);
            SetSrcPos(srcAvatar);
            if (dstAvatars != null)
            {
                for (int i = 0; i < dstAvatars.Count; i++)
                {
                    // Hit times stay zero until DoLaunch computes them from the launch position.
                    mHitTarget.AddLast(new HitTimeTarget(0 /* init it in DoLaunch() */, dstAvatars[i]));
                }
            }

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
            mGO.transform.parent = parent;
            mGO.transform.localPosition = mSubTimePos.offsetPos;
            mGO.transform.localRotation = Quaternion.identity;
            // With placeInWorld the missile leaves the bone but keeps its world position, because
            // Unity preserves it when the parent is reassigned.
            if (mSubTimePos.placeInWorld)
                mGO.transform.parent = AvatarAppearance.SkillSystemWorldRootNode;
        }
        public void DoLaunch()
        {
            mGO.transform.parent = AvatarAppearance.SkillSystemWorldRootNode;
            mStatus = Status.Launched;
            mSrcPos = mGO.transform.position;
            mDstPos = mSrcPos;
            // The path is a fixed offset along world x, leftward for a mirrored caster, regardless
            // of where the targets stand.
            mDstPos += (mIsCasterMirrored ? new Vector3(-mInfo.attackLengthOnMultipleTarget, 0, 0) : new Vector3(mInfo.attackLengthOnMultipleTarget, 0, 0));
            mMoveTimePassed = 0f;
            // Example: attackLengthOnMultipleTarget 10 at speed 5 gives a 2-second flight.
            mMoveDuration = mInfo.attackLengthOnMultipleTarget / mInfo.speed;

            if (mHitTarget.Count > 0)
            {
                // 在 DoLaunch() 中设置每个目标的时间
                for (LinkedListNode<HitTimeTarget> itr = mHitTarget.First; itr != null; itr = itr.Next)
                {
                    // Hit time is the absolute x distance from launch to target divided by speed,
                    // brought forward by the time needed to cover missileLength and floored at
                    // zero. Example: a target 6 units away with speed 5 and missileLength 1 gives
                    // 1.2 − 0.2 = 1.0 s. Targets on either side of the launch point get a time.
                    itr.Value.time = Mathf.Abs(itr.Value.target.transform.position.x - mSrcPos.x) / mInfo.speed;
                    itr.Value.time = Math.Max(0, itr.Value.time - mInfo.missileLength / mInfo.speed);
                }
            }
        }

        public override void Dispose()
        {
            mEffManager.Dispose();
            GameObject.Destroy(mGO);
            // Destroys every effect root created by DoHit before the dictionary is dropped.
            foreach (var kv in mHitEffectTargets)
                for (int i = 0; i < kv.Value.Count; i++)
                    GameObject.Destroy(kv.Value[i].gameObject);
            mHitEffectTargets = null;
        }
        #endregion

        public override void DoHit(List<AvatarAppearance> targets)
        {
            // A null or empty batch creates no timeline.
            if (targets == null || targets.Count == 0)
                return;

            // Each call adds its own timeline, so separate batches of hits play independently. A
            // null target inside a batch is skipped, but the timeline is still added.
            TimeLine eventTimeLine = new TimeLine(mInfo.eventsAfterHit, 1f);
            mHitEffectTargets.Add(eventTimeLine, new List<Transform>());
            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] == null)
                    continue;

                Transform dummy = targets[i].GetHitPartTransform(mInfo.ConvertHitFxPosTypeToHitTarget());
                GameObject effectRoot = new GameObject();
                effectRoot.transform.SetParentAndClearLocal(AvatarAppearance.SkillSystemWorldRootNode);
                effectRoot.name = string.Format("{0}_hitEffect_{1}", mGO.name, targets[i].name);
                effectRoot.transform.position = dummy.position;
                effectRoot.transform.forward = Vector3.forward;
                effectRoot.SetLayer(mGO.layer);
                mHitEffectTargets[eventTimeLine].Add(effectRoot.transform);
            }
        }

        #region update

        public override void Pause()
        {
            mPause = true;
            mMainFXTimeline.Pause();
            mEffManager.Pause();
        }
        public override void Resume()
        {
            mPause = false;
            mMainFXTimeline.Resume();
            mEffManager.Resume();
        }

        List<AvatarAppearance> UpdateMovement(float dt, out UpdateResult ures)
        {
            mMoveTimePassed += dt;
            List<AvatarAppearance> hittedTargets = null;

            // While travel time remains, the position is interpolated along the path, and every
            // target whose hit time has passed is reported once and removed.
            if (mMoveTimePassed <= mMoveDuration)
            {
                mGO.transform.position = Vector3.Lerp(mSrcPos, mDstPos, mMoveTimePassed / mMoveDuration);
                ures = UpdateResult.Continue;

                if (mHitTarget.Count > 0)
                {
                    LinkedListNode<HitTimeTarget> itr = mHitTarget.First;
                    while (itr != null)
                    {
                        if (itr.Value.time < mMoveTimePassed)
                        {
                            if (hittedTargets == null)
                                hittedTargets = new List<AvatarAppearance>();

                            hittedTargets.Add(itr.Value.target);
                            ures = UpdateResult.Hit;
                            
                            LinkedListNode<HitTimeTarget> next = itr.Next;
                            // Next is read before Remove so the walk can continue after the node
                            // leaves the list.
                            mHitTarget.Remove(itr);
                            itr = next;
                        }
                        else
                            itr = itr.Next;
                    }
                }
                return hittedTargets;
            }
            else
            {
                // When the flight ends, the main effects are disposed and the status becomes
                // HitConfirmed. Targets never reached are all reported as hit now: for example,
                // with a 2 s flight, a target 15 units away at speed 5 with missileLength 1 has
                // hit time 2.8 s.
                mStatus = Status.HitConfirmed;
                mEffManager.Dispose();
                ures = UpdateResult.Continue;

                // 检查是否未命中目标
                if (mHitTarget.Count > 0)
                {
                    ures = UpdateResult.Hit;
                    hittedTargets = new List<AvatarAppearance>();
                    for (LinkedListNode<HitTimeTarget> itr = mHitTarget.First; itr != null; itr = itr.Next)
                        hittedTargets.Add(itr.Value.target);
                    mHitTarget.Clear();
                }

                return hittedTargets;
            }
        }

        void UpdateHitEffectTimeline(float dt)
        {
            if (!(mHitEffectTargets.Count > 0))
                return;
            foreach (var kv in mHitEffectTargets)
            {
                UpdateTimeline(kv.Key, dt, kv.Value);
            }
        }

        void CheckFinish(out UpdateResult ures)
        {
            // Finished only when every after-hit timeline has no untriggered events and all its
            // effects should be dead; with no timelines at all, it finishes at once.
            bool finished = true;
            foreach (var kv in mHitEffectTargets)
            {
                if (kv.Key.HaveUntriggeredEvent() ||
                    !kv.Key.IsAllEffectShouldBeDead())
                {
                    finished = false;
                    break;
                }
            }
            
            ures =  finished ? UpdateResult.Die : UpdateResult.Continue;
        }
        
        /// <summary>
        /// ProcessOneGeneralSkillInfo -> UpdateSubObjectControllers()调用
        /// Return: 该SO此次Update后的击中敌人信息, 击中则返回,否则返回null
        /// </summary>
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
                UpdateTimeline(mMainFXTimeline, dt, mEffectParent);
                mTimeLeftBeforeLaunch -= dt * mTimeScaleBeforeLaunch;
                if (mTimeLeftBeforeLaunch <= 0f)
                    DoLaunch();
                ures = UpdateResult.Continue;
                return null;
            }
            else if (mStatus == Status.Launched)
            {
                // While the missile is Launched, the main effect and any earlier hit timelines
                // keep running alongside the movement.
                UpdateTimeline(mMainFXTimeline, dt, mEffectParent);
                UpdateHitEffectTimeline(dt);
                return UpdateMovement(dt, out ures);
            }
            else if (mStatus == Status.HitConfirmed)
            {
                // After the flight only the hit timelines run, until CheckFinish reports Die.
                UpdateHitEffectTimeline(dt);
                CheckFinish(out ures);
                return null;
            }
            // Any other status returns no hits and Continue.
            return null;
        }
        #endregion
    }
}
