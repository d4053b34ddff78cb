/*
 * Holds the serializable appearance settings for one character: prefab name, attached effects,
 * animation clips, scale limits, magic weapon animation data and a swap texture. Deserialize has
 * to run before the clips are used, and ExportEffectResources gathers every effect path this data
 * refers to into a set the caller owns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    /// <summary>
    /// 角色表现的设定数据
    /// </summary>
    [System.Serializable]
    public class AvatarAppearanceData
    {
        [HideInInspector]
        public string ID;
        [LabelName("Prefab名称")]
        public string AvatarPrefab;
        public List<EntityEffectInfo> AvatarFxList = new List<EntityEffectInfo>();
		public List<CombinedAnimationClip> AnimClips = new List<CombinedAnimationClip>();
        [MinMaxRange(0.2f, 4f, "角色大小")]
        public float avatarScale = 1f;
        [MinMaxRange(0.2f, 5f, "阴影大小")]
        public float shadowScale = 1f;
        [LabelName("法宝技能动画数据")]
        public MagicWeaponAnimData mwAnimData;
        [LabelName("换装贴图")]
        public string extraTexture = null;

        /// <summary>
        /// Forwards to each clip in list order; an empty clip list leaves nothing to do.
        /// </summary>
        public void Deserialize()
        {
            for (int i = 0; i < AnimClips.Count; i++)
                AnimClips[i].Deserialize();
        }

        /// <summary>
        /// Effect paths are added first, then each clip adds its own paths; a path already in the
        /// set is kept once.
        /// </summary>
        public void ExportEffectResources(ref HashSet<string> resources)
        {
            for (int i = 0; i < AvatarFxList.Count; i++)
            {
                if (!resources.Contains(AvatarFxList[i].resPath))
                    resources.Add(AvatarFxList[i].resPath);
            }

            for (int i = 0; i < AnimClips.Count; i++)
                AnimClips[i].ExportEffectResources(ref resources);
        }
    }

    /// <summary>
    /// Wraps the data in a ScriptableObject so it can be stored as an asset.
    /// </summary>
    public class AvatarAppearanceDataItem : ScriptableObject
    {
        public AvatarAppearanceData appData;
    }
}
