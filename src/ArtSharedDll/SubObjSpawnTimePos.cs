/*
 * Serializable spawn settings for a sub-object: the attach bone and offset, whether it detaches to
 * world space, a creation time and the delay before launch.
 */
using System;
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    [Serializable]
    public class SubObjSpawnTimePos
{
    [LabelName("唯一触发")]
    public bool onlyTriggerOnce;
    [LabelName("世界坐标系")]
    public bool placeInWorld;
    [LabelName("父骨骼名")]
    public string parentBone;
    [LabelName("位置偏移")]
    public Vector3 offsetPos;
    [MinMaxRange(0f, 5f, "创建时间")]
    public float createTime = 0f;
    [MinMaxRange(0f, 5f, "延时发射")]
    public float launchAfterCreation = 0f;
}
}
