/*
 * Serializable settings for a magic weapon skill animation, holding data only. LabelName gives
 * each field its inspector label, and MinMaxRange carries two bounds and a label: move speeds
 * default to 10 within 0.1 to 50, while the cast delay, hide time and hide duration default to 0
 * within 0 to 5. posOffsetList starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    /// <summary>
    /// 法宝技能动画数据
    /// </summary>
    [Serializable]
    public class MagicWeaponAnimData
    {
        [LabelName("动画类型")]
        public MWAnimType animType = MWAnimType.Weapon_Ranged;
        [LabelName("前置施法动画名")]
        public string preCastAnimName;
        [LabelName("位置偏移列表")]
        public List<Vector3> posOffsetList = new List<Vector3>();
        [LabelName("移动目标偏移")]
        public Vector3 moveTargetOffset;
        [LabelName("多个目标的中点为移动目标")]
        public bool multiAvatarAsMoveTarget;
        [MinMaxRange(0.1f, 50f, "前置移动速度")]
        public float preMoveSpeed = 10f;
        [MinMaxRange(0.1f, 50f, "后置移动速度")]
        public float postMoveSpeed = 10f;
        [LabelName("按移动动画长度调整速度")]
        public bool adjustMoveLenByMoveAnimLen;
        [MinMaxRange(0f, 5f, "施法后延时")]
        public float postCastDelay = 0f;
        [MinMaxRange(0f, 5f, "隐藏时间")]
        public float hideTime = 0f;
        [MinMaxRange(0f, 5f, "隐藏持续时间")]
        public float hideDuration = 0f;
    }
}
