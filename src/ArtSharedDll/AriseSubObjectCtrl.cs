/*
 * Drives one arise sub-object through its life. It is placed on or around its targets, then plays
 * a pre-launch timeline until a scaled countdown runs out. It then plays a post-launch timeline
 * until hitTriggerTime has passed and reports a hit together with its targets. The caller answers
 * that hit with DoHit, which starts the post-hit timeline and re-anchors effects on each target.
 * Update then returns Die once the launch and hit timelines have both fired every event and their
 * effects are dead.
 */
using System;
using System.Collections.Generic;
using UnityExtension;
using UnityEngine;

namespace ArtSharedDll
{
	public class AriseSubObjectCtrl : SubObjectCtrlBase
	{
		private AriseSubObjectInfo mInfo;
		private SubObjSpawnTimePos mSubTimePos;
		
		private TimeLine mTimeLineAfterCreation;
		private TimeLine mTimeLineAfterLaunch;
		private TimeLine mTimeLineAfterHit;

		private float mTimeScaleBeforeLaunch;
		private float mTimeLeftBeforeLaunch;

        //目标角色列表
        private List< AvatarAppearance > mTargetAvatarList;
		
		private bool mPause = false;
		
		public AriseSubObjectCtrl ( RuntimeSubObjInfo info, AvatarAppearance srcAvatar, IEnumerable< AvatarAppearance > targetAvatar, Vector3 dstPos, Vector3 mainCharOriginPos ) : base ( srcAvatar.mirrorEnabled, srcAvatar.gameObject.layer )
		{
			mInfo = TypeCaster.TypeCastWithCheck< AriseSubObjectInfo > ( info.subObjInfo );
			mSubTimePos = info.subObjTimePos;
			mTimeLeftBeforeLaunch = mSubTimePos.launchAfterCreation;
			mTimeScaleBeforeLaunch = info.timeScaleBeforeLaunch;
			// A null target sequence gives an empty list, so later code can index and copy the
			// list without null checks.
			mTargetAvatarList = targetAvatar != null ? new List< AvatarAppearance > ( targetAvatar ) : new List< AvatarAppearance > ( );
			// The name is built from the type and the sort id, for example SubObj_Arise_3 when
			// sortId is 3.
			mGO.name = string.Format ( "SubObj_{0}_{1}", mInfo.SOType, mInfo.sortId );

			switch ( mInfo.subType )
			{
			case AriseSubObjectInfo.AriseSubType.Single:
			case AriseSubObjectInfo.AriseSubType.Multiple:
				// Single and Multiple sit on the first target's hit part, or at dstPos when there
				// is no target.
				mGO.transform.position = targetAvatar != null && mTargetAvatarList.Count > 0 ? mTargetAvatarList [ 0 ].GetHitPartTransform ( mInfo.hitTarget ).position : dstPos;
				break;

			case AriseSubObjectInfo.AriseSubType.AoE:
				{
					float midPosX = 0;
					int midCount = 0;
					
					// AoE passes the mean X of every target's hit part to SetX on
					// mainCharOriginPos, so targets at x = 2, 4 and 9 give 5. With no targets it
					// falls back to dstPos.
					for ( int i = 0, cnt = targetAvatar != null ? mTargetAvatarList.Count : 0; i < cnt; ++i )
					{
						midPosX += mTargetAvatarList [ i ].GetHitPartTransform ( mInfo.hitTarget ).position.x;
						++midCount;
					}
					
					mGO.transform.position = midCount > 0 ? mainCharOriginPos.SetX( midPosX / midCount ) : dstPos;
				}
				break;
			}

			mGO.transform.forward = Vector3.forward;
			// This is built before the launch check below because DoLaunch advances this timeline.
			mTimeLineAfterCreation = new TimeLine ( mInfo.eventsBeforeLaunch, 1 );
			// Only an exact zero launches at once. A negative delay waits for the first Update,
			// where the <= 0 test fires.
			if ( mTimeLeftBeforeLaunch == 0 )  DoLaunch ( );
		}

        #region Interface
        /// <summary>
        /// Setting mPause makes Update return early, so neither the timelines nor the effect
        /// manager advance until Resume.
        /// </summary>
        public override void Pause ( )
		{
			mPause = true;
			mEffManager.Pause ( );
		}

		public override void Resume ( )
		{
			mPause = false;
			mEffManager.Resume ( );
		}
		
		/// <summary>
		/// Releases references, disposes the effect manager and destroys mGO. Update must not run
		/// afterwards, because its branches read the nulled fields.
		/// </summary>
		public override void Dispose ( )
		{
			mInfo = null;
			mTimeLineAfterLaunch = null;
			mTimeLineAfterCreation = null;
			mTimeLineAfterHit = null;
			mEffectParent = null;
			mEffManager.Dispose ( );
			UnityEngine.Object.Destroy ( mGO );
		}
        #endregion

        #region Private Function
        private void DoLaunch ( )
		{
			// The creation timeline gets one last negligible tick here. Once the status leaves
			// Prepare, Update never advances it again.
			UpdateTimeline ( mTimeLineAfterCreation, 0.000001f, mEffectParent );
			mStatus = SubObjectCtrlBase.Status.Launched;
			mTimeLineAfterLaunch = new TimeLine ( mInfo.eventsBeforeHit, 1 );
		}
        #endregion
        #region Public Interface
        /// <summary>
        /// Called in answer to a reported hit. A null list keeps the current effect parents. Any
        /// non-null list, even an empty one, replaces them with one child anchor per target at the
        /// part chosen by ConvertHitFxPosTypeToHitTarget, on mGO's layer.
        /// </summary>
        public override void DoHit ( List< AvatarAppearance > targets )
		{
			mStatus = SubObjectCtrlBase.Status.HitConfirmed;
			mTimeLineAfterHit = new TimeLine ( mInfo.eventsAfterHit, 1 );
			
			if ( targets != null )
			{
				//移动模型parent Transform
				mEffectParent.Clear ( );
				for ( int i = 0; i < targets.Count; ++i )
				{
					Transform hitParent = targets [ i ].GetHitPartTransform ( mInfo.ConvertHitFxPosTypeToHitTarget ( ) );
					GameObject go = new GameObject ( );
					go.name = string.Format ( "hit {0}", targets [ i ].name );
					go.transform.parent = mGO.transform;
					go.transform.position = hitParent.position;
					go.transform.forward = Vector3.forward;
					go.SetLayer( mGO.layer );
					mEffectParent.Add ( go.transform );
				}
			}
		}

		/// <summary>
		/// Returns the targets only on the frame the hit is detected. Otherwise it returns null,
		/// with Continue, or with Die at the end.
		/// </summary>
		public override List< AvatarAppearance > Update ( float dt, out SubObjectCtrlBase.UpdateResult ures )
		{
            //暂停中
			if ( mPause )
			{
				ures = SubObjectCtrlBase.UpdateResult.Continue;
				return null;
			}
			
			mEffManager.Update ( dt );

			ures = SubObjectCtrlBase.UpdateResult.Continue;
		
            //物体创建之后，发射之前阶段
			if ( mStatus == SubObjectCtrlBase.Status.Prepare )
			{
				UpdateTimeline ( mTimeLineAfterCreation, dt, mEffectParent );

				// The countdown is scaled by timeScaleBeforeLaunch. A 1 s delay at scale 0.5 with
				// dt 0.1 drops by 0.05 per frame and launches after 20 frames.
				mTimeLeftBeforeLaunch -= dt * mTimeScaleBeforeLaunch;
				
				//达到发射时间，发射
				if ( mTimeLeftBeforeLaunch <= 0 )
				{
					DoLaunch ( );
				}
			}
            //发射后命中之前阶段
			else if ( mStatus == SubObjectCtrlBase.Status.Launched )
			{
				UpdateTimeline ( mTimeLineAfterLaunch, dt, mEffectParent );

				//hit judge
				if ( mTimeLineAfterLaunch.GetTime ( ) > mInfo.hitTriggerTime)
				{
					mStatus = SubObjectCtrlBase.Status.JustHit;
                    //触发事件，发射和命中ok了，发生hit事件
					ures = SubObjectCtrlBase.UpdateResult.Hit;
					// This is a copy, so the caller can change it without touching
					// mTargetAvatarList.
					return new List< AvatarAppearance > ( mTargetAvatarList );
				}
			}
            //已经命中
			else if ( mStatus == SubObjectCtrlBase.Status.HitConfirmed )
			{
				UpdateTimeline ( mTimeLineAfterLaunch, dt, mEffectParent ); //hit 之前的特效同样更新，防止乱飞
				UpdateTimeline ( mTimeLineAfterHit, dt, mEffectParent );

				if ( !mTimeLineAfterHit.HaveUntriggeredEvent ( ) && 
					 mTimeLineAfterHit.IsAllEffectShouldBeDead ( ) &&
					 !mTimeLineAfterLaunch.HaveUntriggeredEvent ( ) &&
				     mTimeLineAfterLaunch.IsAllEffectShouldBeDead ( ) ) //hit 之前的特效为空
				{
					ures = SubObjectCtrlBase.UpdateResult.Die;
					return null;
				}
			}

			return null;
		}
        #endregion
    }
}
