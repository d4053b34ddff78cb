/*
 * Serializable description of one action in a combined animation: the raw clip it plays, its
 * speed, sub-object spawn settings and an effect event container. Deserialize and
 * ExportEffectResources both forward to that container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    [Serializable]
    public class CombinedAnimationClip
    {
        [LabelName("组合动画名")]
        public string animName;              // 动画名
        [LabelName("原始动画名")]
        public string rawClipName;           // 该模型原始动画名
        [MinMaxRange(0.1f, 2f, "播放速度")]
        public float speed = 1f;             // 播放速度
        public List<SubObjSpawnTimePos> subObjTimePosList = new List<SubObjSpawnTimePos>();
        public TimeLineEffectContainer events = new TimeLineEffectContainer();

        public void Deserialize()
        {
            events.Deserialize();
        }
        public void ExportEffectResources(ref HashSet<string> resources)
        {
            events.ExportEffectResources(ref resources);
        }
    }
}
