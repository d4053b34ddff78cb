/*
 * Serializable data for skill sub-objects placed on a timeline. The base class fixes the
 * sub-object type at construction and supplies empty hooks for resource export, deserialization
 * and Obj2Path. The Arise and Missile subclasses override these hooks by fanning out to each of
 * their effect containers. RuntimeSubObjInfo pairs a sub-object with its spawn timing so the pair
 * can be scheduled as a timeline event, and TargetCountType tells how hits on targets are grouped
 * into hit events.
 */
using System;
using System.Collections.Generic;
using UnityExtension;
using UnityEngine;

namespace ArtSharedDll
{
    [Serializable]
	public class SubObjectInfoBase : TimeLineEvent
	{
		/// <summary>
		/// This value appears in the spawned object's name, for example SubObj_Arise_2.
		/// </summary>
		[ MinMaxRange ( 0, 5, "排序ID" ) ]
		public int   sortId;


		
		/// <summary>
		/// Set only by the constructor and exposed read-only through SOType.
		/// </summary>
		[ SerializeField, HideInInspector ]
		protected SubObjectType mSOType;
		
		public SubObjectInfoBase ( SubObjectType t ) : base ( TimeLineEventCatagory.SubObject )
		{
			mSOType = t;
		}
		
		public SubObjectType SOType
		{
			get
			{
				return mSOType;
			}
		}
        // 导出所有需要的特效资源
		//모든 필요한 자원(assets, effect) 익스포트
		public virtual void ExportEffectResources(ref HashSet< string > resources )
		{
		}

		public virtual void Deserialize ( )
		{
		}

        // 从Object变为Path
        public virtual void Obj2Path ( DelegateSetPathByObject getPath, bool clearObjRef )
		{
		}

        // 命中类型
		public virtual SubObjTargetCountType TargetCountType ( )
		{
			// The default is a single hit event on a single target.
			return SubObjTargetCountType.SingleTarget;
		}

	}


   //一个子物体，有可能发射多次
   public class RuntimeSubObjInfo : TimeLineEvent
   {
       public SubObjectInfoBase subObjInfo;    //子物体
       public SubObjSpawnTimePos subObjTimePos;    //出现时间和发射时间
       public float timeScaleBeforeLaunch; //发射前时间流逝速度
       /// <summary>
       /// Takes its trigger time and once-only flag from the spawn timing, so this event fires at
       /// createTime. The launch delay stays in subObjTimePos for the controller to read.
       /// </summary>
       public RuntimeSubObjInfo(SubObjectInfoBase so, SubObjSpawnTimePos tp, float timeSpeed)
           : base(TimeLineEventCatagory.RuntimeSubObj)
       {
           triggerTime = tp.createTime;
           onlyTriggerOnce = tp.onlyTriggerOnce;
           subObjInfo = so;
           subObjTimePos = tp;
           timeScaleBeforeLaunch = timeSpeed;
       }
   }

	[Serializable]
    //角色出现位置
    //子物体继承这个位置信息
	public class AriseSubObjectInfo : SubObjectInfoBase
	{
		
		/// <summary>
		/// AriseSubObjectCtrl uses this to place the object: Single and Multiple on the first
		/// target, AoE at the targets' mean X.
		/// </summary>
		public enum AriseSubType
		{
            //单体
			Single,
            //多体
			Multiple,
            //全体
			AoE
		}

		//Subtype
		[ LabelName ( "Arise子类型" ) ]
		public AriseSubType subType;
		
		//hitObj
		[LabelName("命中位置")]
		public FxTarget hitTarget;
		/// <summary>
		/// Chooses where post-hit effects are anchored, as resolved by
		/// ConvertHitFxPosTypeToHitTarget.
		/// </summary>
		[LabelName("命中后特效位置")]
		public HitFxPosType hitFxPosType;
		
		/// <summary>
		/// Played from creation until launch. eventsBeforeHit plays after launch and eventsAfterHit
		/// plays after DoHit.
		/// </summary>
		public TimeLineEffectContainer eventsBeforeLaunch = new TimeLineEffectContainer ( );

        public TimeLineEffectContainer eventsBeforeHit = new TimeLineEffectContainer();

		
		/// <summary>
		/// AriseSubObjectCtrl reports the hit only once the post-launch timeline's time is strictly
		/// greater than this value.
		/// </summary>
		[MinMaxRange(0, 10, "发射后命中时间")]
		public float hitTriggerTime = 1.0f;

        //hitTarget之后特效
        public TimeLineEffectContainer eventsAfterHit = new TimeLineEffectContainer ( );
        public AriseSubObjectInfo ( ) : base ( SubObjectType.Arise )
		{

		}

        // 导出所有需要的特效资源
		//모든 필요한 자원(assets, effect) 익스포트
		public override void ExportEffectResources ( ref HashSet< string > resources )
		{
			eventsBeforeLaunch.ExportEffectResources ( ref resources );
            eventsBeforeHit.ExportEffectResources(ref resources);
			eventsAfterHit.ExportEffectResources ( ref resources );
		}

		public override void Deserialize ( )
		{
			eventsBeforeLaunch.Deserialize ( );
            eventsBeforeHit.Deserialize();
            eventsAfterHit.Deserialize();
		}

		public override void Obj2Path ( DelegateSetPathByObject getPath, bool clearObjRef )
		{
			eventsAfterHit.Obj2Path ( getPath, clearObjRef );
            eventsBeforeHit.Obj2Path(getPath, clearObjRef);
            eventsBeforeLaunch.Obj2Path ( getPath, clearObjRef );
		}

		//each object can trigger only 1 hit event
		public override SubObjTargetCountType TargetCountType ( )
		{
            // Maps Single to SingleTarget, Multiple to MultipleTargetByMultipleSubObj and AoE to
            // MultipleTargetBy1SubObj. Any other value falls back to SingleTarget without a
            // warning.
            switch (subType)
            {
                //Attack某一个角色的话，发生一次hit事件
                case AriseSubType.Single:
                {
					return SubObjTargetCountType.SingleTarget;
				}
                //Attack多个角色的话，每个子物体发生一次hit事件
                case AriseSubType.Multiple:
                {
					return SubObjTargetCountType.MultipleTargetByMultipleSubObj;
				}
                //攻击整体角色的话，只有一次hit事件
                case AriseSubType.AoE:
                {
					return SubObjTargetCountType.MultipleTargetBy1SubObj;
				}
			}
			
			return SubObjTargetCountType.SingleTarget;
		}
		
		//不同的技能攻击，特效中的空节点不同
		public FxTarget ConvertHitFxPosTypeToHitTarget ( )
		{
			//similar as hit target
			switch ( hitFxPosType )
			{
			// SameAsHitTarget reuses hitTarget, and each fixed choice maps to the FxTarget of the
			// same name. Anything else defaults to Body.
			case HitFxPosType.SameAsHitTarget:
				return hitTarget;

			case HitFxPosType.Top:
				return FxTarget.Top;

			case HitFxPosType.Body:
				return FxTarget.Body;

            case HitFxPosType.Foot:
                return FxTarget.Foot;
			}
			
			return FxTarget.Body;
		}
	}

	[Serializable]
	public class MissileSubObjectInfo : SubObjectInfoBase
	{
		
		/// <summary>
		/// TargetCountType turns this choice into a hit-event grouping.
		/// </summary>
		public enum MissileSubType
		{
            //一对一
			OneOnOne,
            //攻击前方矩形范围
			AttackFrontRectangle,
            //近处多个敌人命中
			N_ON_N,
            //连锁型攻击，攻击附近钱一个范围内多个目标中最近的
			Chain
		}

		// Subtype
		[ LabelName ( "导弹子类型" ) ]
		public MissileSubType subType;
		
		//hitObj
		[LabelName("命中位置")]
		public FxTarget hitTarget;
		[LabelName("命中后特效位置")]
		public HitFxPosType hitFxPosType;
		
        /// <summary>
        /// Exported, deserialized and converted together with eventsAfterHit.
        /// </summary>
        public TimeLineEffectContainer mainFx = new TimeLineEffectContainer();

		//某个character hit之后立刻消失的faction
		//单体：上体，命中之后立刻消失（一个角色）
		//矩形范围：上体，命中之后全部消失（从目标中获取）
		//连锁型：身体，命中之后立刻消失（一个角色）
		//多体：身体，命中之后立刻消失（一个角色）,全部命中之后全部消失

		[MinMaxRange(0, 1, "单个命中前延时" )]
		public float delayBeforeHit = 0f;
		[MinMaxRange(0, 1, "全部命中后延时")]
		public float delayAfterAllHit = 0f;
		[MinMaxRange(0.1f, 100, 0.1f,9999, "速度")]
		public float speed = 5.0f;

		[MinMaxRange(0, 90, "角度")]
		public float angle = 0.0f;
		//导弹自身的宽度，没去攻击一个物体，会击沉这个导弹自身宽度
		[MinMaxRange(0, 5f, "提前命中距离")]
		public float missileLength = 0.2f;
		//攻击的范围的最大长度
		[MinMaxRange(0.1f,25f, "攻击前方矩形区域的长度")]
		public float attackLengthOnMultipleTarget = 5.0f;



        public TimeLineEffectContainer eventsAfterHit = new TimeLineEffectContainer ( );
		
		public MissileSubObjectInfo ( ) : base ( SubObjectType.Missile )
		{
		}

		public override void ExportEffectResources ( ref HashSet< string > resources )
		{
			mainFx.ExportEffectResources ( ref resources );
			eventsAfterHit.ExportEffectResources ( ref resources );
		}

		public override void Deserialize ( )
		{
			mainFx.Deserialize ( );
			eventsAfterHit.Deserialize ( );
		}

		public override void Obj2Path ( DelegateSetPathByObject getPath, bool clearObjRef )
		{
			mainFx.Obj2Path ( getPath, clearObjRef );
			eventsAfterHit.Obj2Path ( getPath, clearObjRef );
		}

		//each object can trigger only 1 hit event
		public override SubObjTargetCountType TargetCountType ( )
		{
			// Chain and AttackFrontRectangle both map to one sub-object hitting several targets.
			// Unlike the Arise version, an unmapped value logs a warning before defaulting to
			// SingleTarget.
			switch ( subType )
			{
			case MissileSubType.OneOnOne:
				{
					return SubObjTargetCountType.SingleTarget;
				}

			case MissileSubType.Chain:
			case MissileSubType.AttackFrontRectangle:
				return SubObjTargetCountType.MultipleTargetBy1SubObj;

			case MissileSubType.N_ON_N:
				return SubObjTargetCountType.MultipleTargetByMultipleSubObj;
			}

			LogWrapper.LogWarning ( "unknown missile subtype " + subType );
			return SubObjTargetCountType.SingleTarget;
		}

		public FxTarget ConvertHitFxPosTypeToHitTarget ( )
		{
			//similar as hit target
			switch ( hitFxPosType )
			{
			// Same mapping as the Arise version: SameAsHitTarget reuses hitTarget, and unmatched
			// values give Body.
			case HitFxPosType.SameAsHitTarget:
				return hitTarget;

			case HitFxPosType.Top:
				return FxTarget.Top;

			case HitFxPosType.Body:
				return FxTarget.Body;

            case HitFxPosType.Foot:
                return FxTarget.Foot;
			}
			
			return FxTarget.Body;
		}
	}
}
