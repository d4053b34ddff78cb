/*
 * Turns an effect description into a controller that is already playing, choosing the controller
 * by FxType. A null description or an unknown type logs an error and returns null. Failing to get
 * an entity resource instance also returns null, but without logging.
 */
using System.Collections.Generic;
using UnityExtension;
using UnityEngine;

namespace ArtSharedDll
{
	//factory create 
	public class EffectFactory
	{
        public static EffectControllerBase CreateEffect ( EffectInfoBase eff, Transform fallbackParent, Dictionary<string, Transform> bones, bool needMirror )
		{
			if ( eff == null )
			{
				LogWrapper.LogError ( "effect info is null, can't be created" );
				return null;
			}

			switch ( eff.FxType )
			{
			case EffectType.Entity:
				{
					EntityEffectInfo entityEff = TypeCaster.TypeCastWithCheck< EntityEffectInfo > ( eff );
					var res = ResourceManagerHolder.Instance.GetEffectInstance ( entityEff.resPath );
					if ( res == null )
					{
						return null;
					}
					// The spawned instance takes the layer of fallbackParent's GameObject.
					res.SetLayer ( fallbackParent.gameObject.layer );

					EntityEffectController entEff = new EntityEffectController(entityEff, res, fallbackParent, bones, needMirror);
					entEff.Play ( );
					return entEff;
				}

			case EffectType.Shake:
				{
					ShakeEffectInfo shakeEff = TypeCaster.TypeCastWithCheck< ShakeEffectInfo > ( eff );
					ShakeEffectController shakeController = new ShakeEffectController ( shakeEff );
					shakeController.Play ( );
					return shakeController;
				}
            case EffectType.AvatarCtrl:
                {
                    AvatarCtrlEffectInfo avatarEff = TypeCaster.TypeCastWithCheck<AvatarCtrlEffectInfo>(eff);
                    AvatarCtrlEffectController avatarCtrlEffectController = new AvatarCtrlEffectController(avatarEff, fallbackParent);
                    avatarCtrlEffectController.Play();
                    // Only one scale controller drives a transform at a time. An existing one is
                    // marked Terminal, and its original scale is passed to the new one so stacked
                    // effects restore the real size. If the old one had grown a scale of 1 to 2.5,
                    // the new one grows from 2.5 but still ends at 1.
                    if (AvatarCtrlEffectController.ControllerDic.ContainsKey(fallbackParent))
                    {
                        var oldController = AvatarCtrlEffectController.ControllerDic[fallbackParent];
                        oldController.Terminal = true;
                        avatarCtrlEffectController.SetOriginScale(oldController.GetOriginScale());
                        AvatarCtrlEffectController.ControllerDic[fallbackParent] = avatarCtrlEffectController;
                    }
                    else
                    {
                        AvatarCtrlEffectController.ControllerDic.Add(fallbackParent, avatarCtrlEffectController);
                    }
                    return avatarCtrlEffectController;
                }
			}

			LogWrapper.LogError ( "unknown effect type: " + eff.FxType );
			return null;
		}
	}
}
