/*
 * Enumerations for effect timeline data: effect kinds, the body point an effect attaches to, where
 * hit effects are placed, how spawned sub-objects pick targets and appear, and timeline event
 * categories.
 */
using UnityEngine;

namespace ArtSharedDll
{
    public enum EffectType
    {
        Entity,
        Shake,
        AvatarCtrl,
    }

    public enum FxTarget
    {
        Top,
        Body,
        Foot,
    }

    public enum HitFxPosType
    {
        SameAsHitTarget,
        Top,
        Body,
        Foot,
    }

    public enum SubObjTargetCountType
    {
        SingleTarget,   //单目标
        MultipleTargetBy1SubObj,   //单子弹多目标
        MultipleTargetByMultipleSubObj,    //多子弹多目标
    }

    public enum SubObjectType
    {
        Arise,  // 原地生成
        Missile,  // 投射子弹
    }

    public enum TimeLineEventCatagory
    {
        Effect,
        SubObject,
        RuntimeSubObj,
    }

}
