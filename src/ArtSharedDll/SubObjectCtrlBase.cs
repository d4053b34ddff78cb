/*
 * Base for skill-spawned objects that live outside any avatar. The constructor creates a
 * GameObject under the shared skill world root on the caster's layer, registers it as the default
 * effect parent and starts in Prepare. Subclasses report progress from Update through UpdateResult
 * and a target list, and apply hits in DoHit. UpdateTimeline spawns timeline effects into the
 * shared effect container.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtension;

namespace ArtSharedDll
{
    public abstract class SubObjectCtrlBase
    {
        public enum Status
        {
            Prepare,
            Launched,
            JustHit,
            HitConfirmed,
        }

        public enum UpdateResult
        {
            Continue,
            Hit,
            NewSubObj,
            Die
        }

        protected Status mStatus;

        protected BatchEffectController mEffManager;
        protected GameObject mGO;
        protected List<Transform> mEffectParent = new List<Transform>();

        /// <summary>
        /// Passed to every effect this object spawns so the effects mirror like the caster.
        /// </summary>
        protected bool mIsCasterMirrored;

        public SubObjectCtrlBase(bool isCasterMirrored, int srcAvatarLayer)
        {
            mEffManager = new BatchEffectController();
            mGO = new GameObject();
            mGO.transform.SetParentAndClearLocal(AvatarAppearance.SkillSystemWorldRootNode, false);
            mGO.SetLayer(srcAvatarLayer);
            // The object's own transform is the first effect parent; subclasses may add more.
            mEffectParent.Add(mGO.transform);
            mStatus = Status.Prepare;
            mIsCasterMirrored = isCasterMirrored;
        }

        public abstract void Pause();
        public abstract void Resume();

        public Status GetStatus() { return mStatus; }

		public abstract void Dispose();
        public abstract void DoHit(List<AvatarAppearance> targets);

        public abstract List<AvatarAppearance> Update(float dt, out UpdateResult ures);

        /// <summary>
        /// Spawns one effect per Effect event per parent: 3 effect events and 2 parents give 6
        /// effects. No bone map is passed, so the effects attach only to the given parents.
        /// </summary>
        protected void UpdateTimeline(TimeLine tl, float dt, List<Transform> effParent)
        {
            List<TimeLineEvent> evts = tl.CheckTrigger(dt, false);
            if (evts != null)
            {
                for (int i = 0; i < evts.Count; ++i)
                {
                    if (evts[i].Catagory == TimeLineEventCatagory.Effect)
                    {
                        for (int j = 0; j < effParent.Count; ++j)
                        {
                            var eib = TypeCaster.TypeCastWithCheck<EffectInfoBase>(evts[i]);
                            // A null result from the factory is ignored because
                            // BatchEffectController.Add drops nulls.
                            mEffManager.Add(EffectFactory.CreateEffect(eib, effParent[j], null, mIsCasterMirrored));
                        }
                    }
                }
            }
        }
    }
}
