/*
 * Shows one buff on an avatar: construction starts the lasting effects at once, each Trigger adds
 * the trigger effects again, and all of them live in one BatchEffectController that Update, Pause,
 * Resume and Dispose pass through. Each effect follows the avatar's mirror setting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ArtSharedDll
{
    // 角色身上一个 buff 的表现
    public class VisualBuffCtrl
    {
        private AvatarAppearance mAvatar;
        private VisualBuffInfo mInfo;
        private BatchEffectController mEffects = new BatchEffectController();

        public VisualBuffCtrl(AvatarAppearance avatar, VisualBuffInfo info)
        {
            mAvatar = avatar;
            mInfo = info;
            PlayEffects(mInfo.LastingFxList);
        }

        public void Trigger()
        {
            PlayEffects(mInfo.TriggerFxList);
        }

        private void PlayEffects(List<EntityEffectInfo> fxList)
        {
            for (int i = 0; i < fxList.Count; ++i)
            {
                Transform parent = mAvatar.GetAttachNodeUnderBone(fxList[i].parentBone);
                // With no attach node for the bone, the effect goes under the avatar root.
                if (parent == null) parent = mAvatar.transform;
                mEffects.Add(EffectFactory.CreateEffect(fxList[i], parent, null, mAvatar.mirrorEnabled));
            }
        }

        public void Update(float dt)
        {
            mEffects.Update(dt);
        }

        public void Pause()
        {
            mEffects.Pause();
        }

        public void Resume()
        {
            mEffects.Resume();
        }

        public void Dispose()
        {
            mEffects.Dispose();
        }
    }
}
