/*
 * Serializable buff data: effects started when the buff is shown and effects played on each
 * trigger, both read by VisualBuffCtrl.
 */
using System;
using System.Collections.Generic;

namespace ArtSharedDll
{
    // 视觉 buff：持续期间显示的特效，以及每次触发时播放的特效
    [Serializable]
    public class VisualBuffInfo
    {
        public List<EntityEffectInfo> LastingFxList = new List<EntityEffectInfo>();
        public List<EntityEffectInfo> TriggerFxList = new List<EntityEffectInfo>();
    }
}
