/*
 * A serializable skill description holding the character's animation clip name and a container of
 * timed sub-objects. Deserialization and resource export pass straight to that container.
 * ScriptableObject wrappers store either one skill or a list of skills.
 */
using System;
using System.Collections.Generic;
using UnityExtension;
using UnityEngine;

namespace ArtSharedDll
{
    //片段编辑器
    [Serializable]
    public class VisualSkillInfo
    {
        [HideInInspector]
        public string skillName;
        [LabelName("角色动画名")]
        public string combinedAnimationClip = "Attack";
        public TimeLineSubObjectContainer subObjList;
        //动画子物体容器

        public void Deserialize()
        {
            subObjList.Deserialize();
        }

        public void ExportEffectResources(ref HashSet<string> resources)
        {
            subObjList.ExportEffectResources(ref resources);
        }

		//special
		public static readonly VisualSkillInfo DUMMY = new VisualSkillInfo { skillName = "_DUMMY_NONE_VSKL", subObjList = new TimeLineSubObjectContainer()  } ;
    }

    public class SkillItem : ScriptableObject
    {
        public VisualSkillInfo skillInfo;
    }

    public class SkillLib : ScriptableObject
    {
        public List<VisualSkillInfo> skillLib;
    }
}
