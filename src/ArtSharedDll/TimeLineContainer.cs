/*
 * Turns serialized per-type lists into the single ordered lists TimeLine reads.
 * TimeLineEffectContainer merges its three effect lists by triggerTime, TimeLineSubObjectContainer
 * merges its sub-objects by sortId, and RuntimeSubObjContainer pairs every spawn point of a clip
 * with every sub-object of a skill. Events and SubObjects are not serialized and stay empty until
 * Deserialize runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArtSharedDll
{
    // 一段动画或子物体一个阶段的特效，每种特效一个列表（Unity 序列化需要具体类型）
    [Serializable]
    public class TimeLineEffectContainer
    {
        public List<EntityEffectInfo> entityEffectList = new List<EntityEffectInfo>();
        public List<ShakeEffectInfo> shakeEffectList = new List<ShakeEffectInfo>();
        public List<AvatarCtrlEffectInfo> avatarCtrlEffectList = new List<AvatarCtrlEffectInfo>();

        [NonSerialized]
        private List<TimeLineEvent> mEvents = new List<TimeLineEvent>();
        public List<TimeLineEvent> Events { get { return mEvents; } }

        // 合并为一个按触发时间排序的事件列表
        public void Deserialize()
        {
            // OrderBy is a stable sort, so events with equal triggerTime stay in entity, shake,
            // avatar-control order.
            mEvents = entityEffectList.Cast<TimeLineEvent>().Concat(shakeEffectList).Concat(avatarCtrlEffectList)
                .OrderBy(e => e.triggerTime).ToList();
        }

        public void ExportEffectResources(ref HashSet<string> resources)
        {
            // Only entity effects carry resource paths here, and the set merges repeated paths.
            for (int i = 0; i < entityEffectList.Count; ++i)
                resources.Add(entityEffectList[i].resPath);
        }

        public void Obj2Path(DelegateSetPathByObject getPath, bool clearObjRef)
        {
            for (int i = 0; i < entityEffectList.Count; ++i)
            {
                EntityEffectInfo eff = entityEffectList[i];
                // getPath writes the path for resObj into resPath by reference; with clearObjRef
                // the object reference is then dropped.
                getPath(eff.resObj, ref eff.resPath);
                if (clearObjRef) eff.resObj = null;
            }
        }
    }

    // 技能的子物体，每种子物体一个列表
    [Serializable]
    public class TimeLineSubObjectContainer
    {
        public List<AriseSubObjectInfo> ariseSubObjList = new List<AriseSubObjectInfo>();
        public List<MissileSubObjectInfo> missileSubObjList = new List<MissileSubObjectInfo>();

        [NonSerialized]
        private List<SubObjectInfoBase> mSubObjects = new List<SubObjectInfoBase>();
        public List<SubObjectInfoBase> SubObjects { get { return mSubObjects; } }

        // 按 sortId 排序
        public void Deserialize()
        {
            // The stable sort keeps arise before missile for equal sortId; each sub-object then
            // deserializes itself.
            mSubObjects = ariseSubObjList.Cast<SubObjectInfoBase>().Concat(missileSubObjList).OrderBy(so => so.sortId).ToList();
            for (int i = 0; i < mSubObjects.Count; ++i)
                mSubObjects[i].Deserialize();
        }

        public void ExportEffectResources(ref HashSet<string> resources)
        {
            // This reads the serialized lists, so it works without Deserialize.
            foreach (SubObjectInfoBase so in ariseSubObjList.Concat<SubObjectInfoBase>(missileSubObjList))
                so.ExportEffectResources(ref resources);
        }
    }

    // 技能动画运行时的子物体事件：每个出现点发射技能的每个子物体
    public class RuntimeSubObjContainer
    {
        private List<TimeLineEvent> mEvents;
        public List<TimeLineEvent> Events { get { return mEvents; } }

        public RuntimeSubObjContainer(VisualSkillInfo skill, CombinedAnimationClip clip)
        {
            List<RuntimeSubObjInfo> infos = new List<RuntimeSubObjInfo>();
            // One event per spawn point and sub-object: 1 point and 1 arise in the preview give 1,
            // and 2 points and 3 sub-objects give 6. SubObjects must already be deserialized, or
            // it is empty and no events are made.
            for (int i = 0; i < clip.subObjTimePosList.Count; ++i)
            {
                for (int j = 0; j < skill.subObjList.SubObjects.Count; ++j)
                    infos.Add(new RuntimeSubObjInfo(skill.subObjList.SubObjects[j], clip.subObjTimePosList[i], clip.speed));
            }
            mEvents = infos.OrderBy(e => e.triggerTime).Cast<TimeLineEvent>().ToList();
        }
    }
}
