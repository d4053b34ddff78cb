/*
 * Serializable timeline events. Every event has a category fixed at construction, a trigger time
 * and a once-only flag. Effect events add an effect type, which EffectFactory reads to pick a
 * controller, and a maxDuration that becomes the controller's lifetime. The subclasses carry the
 * data for spawned entity effects, camera-shake clips and three-phase avatar scaling.
 */
using System;
using UnityExtension;
using UnityEngine;


namespace ArtSharedDll
{
	[ Serializable ]
	public class TimeLineEvent
	{
		/// <summary>
		/// Set only by the constructor and read through Catagory.
		/// </summary>
		[HideInInspector, SerializeField]
		protected  TimeLineEventCatagory        mCatagory;
    	//触发时间
		[MinMaxRange(0, 10, "触发时间")]
		public float                      triggerTime = 0;
		//only trigger once
		[LabelName("唯一触发")]
		public bool                       onlyTriggerOnce;

		public TimeLineEvent( TimeLineEventCatagory t )
		{
			mCatagory = t;
		}

		//common field
		public TimeLineEventCatagory Catagory
		{
			get
			{
				return mCatagory;
			}
		}
	}

	//the base class of the effect base event and entity effect event and shake effect event
	[ Serializable ]
	public class EffectInfoBase : TimeLineEvent
	{
		/// <summary>
		/// Fixed at construction and read through FxType, which EffectFactory switches on.
		/// </summary>
		[ SerializeField, HideInInspector ]
		protected  EffectType        mFxType;
		
		//持续时间 max duration: material inner animation
		[ MinMaxRange (0, 10, 0, 30000000, "持续时间") ]
		public float                      maxDuration = 5;
		
		public EffectInfoBase ( EffectType t ) : base ( TimeLineEventCatagory.Effect )
		{
			mFxType = t;
		}
		
		public EffectType FxType
		{
            get
            {
                return mFxType;
            }
		}
	}

	[ Serializable ]
	public class EntityEffectInfo : EffectInfoBase
	{
		public enum EntityEffectMirrorType
		{
			None,
			Rotate180,
			ShaderMirror
		}
		
		/// <summary>
		/// The path EffectFactory passes to the resource manager to get the effect instance.
		/// </summary>
		[ HideInInspector ]
		public string                    resPath;
		//material path or unity object path
		[ LabelName ( "特效资源" ) ]
		public UnityEngine.GameObject    resObj;
		//parent transform
		[ LabelName ( "世界坐标系" ) ]
		public bool                      placeInWorld = false;
		[ LabelName ( "父骨骼名" ) ]
		public string      		         parentBone;
		//offset: position or rotation
		[ LabelName ( "位置偏移" ) ]
		public Vector3                   offsetPos;
		[ LabelName ( "旋转偏移(勾选世界坐标系则表示世界下的绝对值，否则表示相对父骨骼旋转值)" ) ]
		public Vector3                   eulerAngle;
		//for direction change 角色镜面
		[ LabelName ( "镜像方式" ) ]
		public EntityEffectMirrorType    mirrorType = EntityEffectMirrorType.None;
		
		public EntityEffectInfo () : base ( EffectType.Entity )
		{
			
		}
	}

	[ Serializable ]
	public class ShakeEffectInfo : EffectInfoBase
	{
		public enum TargetType
		{
			Camera = 0
		}
		
		//震动目标
		[ LabelName ( "震动目标" ) ]
		public TargetType        targetType;
		/// <summary>
		/// ShakeEffectController uses this clip's name as the key on the camera's Animation
		/// component.
		/// </summary>
		[ LabelName ( "动画" ) ]
		public AnimationClip     animationRes;
		
		public ShakeEffectInfo () : base ( EffectType.Shake )
		{
		}
	}

    /// <summary>
    /// The three phase lengths add up to the whole run, so the defaults 2 + 4 + 2 give 8.
    /// scaleRatio is the total growth added to each axis during the first phase.
    /// </summary>
    [Serializable]
    public class AvatarCtrlEffectInfo : EffectInfoBase
    {
        //第一阶段持续时间
        [MinMaxRange(0, 10, "第一阶段时间")]
        public float firstTime = 2;       
        //第二阶段持续时间
        [MinMaxRange(0, 10, "第二阶段时间")]
        public float secondTime = 4;                
        //第三阶段持续时间
        [MinMaxRange(0, 10, "第三阶段时间")]
        public float thirdTime = 2;                
        
        //第二阶段缩放比例
        [MinMaxRange(-1, 5, "缩放比例")]
        public float scaleRatio = 2f;

        public AvatarCtrlEffectInfo() : base(EffectType.AvatarCtrl)
        {
        }
    }
}
