/*
 * Serializable bone lists and reference transforms for a skeleton, set up on a component and read
 * by MirrorSkeleton. SwappedBone describes a left and right bone pair and CentralBone a single
 * bone; their cached rotation, position and flag are private fields without SerializeField, so
 * Unity does not save them and they start at default values on load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class SwappedBone
{
    public Transform left;
    public Transform right;

    /// <summary>
    /// Starts at the default Quaternion value, which no unit rotation equals, so the pair is
    /// mirrored on the first frame.
    /// </summary>
    private Quaternion _leftRot;
    public Quaternion leftRot
    { 
        get
        {
            return _leftRot;
        }
        set
        {
            _leftRot = value;
        }
    }

    private Quaternion _rightRot;
    public Quaternion rightRot
    {
        get
        {
            return _rightRot;
        }
        set
        {
            _rightRot = value;
        }
    }

    private bool _needMirror;
    public bool needMirror
    {
        get
        {
            return _needMirror;
        }
        set
        {
            _needMirror = value;
        }
    }
}

[Serializable]
public class CentralBone
{
    public Transform bone;

    private Quaternion _rot;
    public Quaternion rot
    {
        get
        {
            return _rot;
        }
        set
        {
            _rot = value;
        }
    }

    private Vector3 _pos;
    public Vector3 pos
    {
        get
        {
            return _pos;
        }
        set
        {
            _pos = value;
        }
    }

    private bool _needMirror;
    public bool needMirror
    {
        get
        {
            return _needMirror;
        }
        set
        {
            _needMirror = value;
        }
    }
}

public class SkeletonMirrorData : MonoBehaviour
{
    public Transform _dummyTop;
    public Transform _dummyFabao;
    public Transform _dummyHit;
    public Transform _dummyLeftHand;
    public Transform _dummyRightHand;
    public Transform _dummyWeapon;

    /// <summary>
    /// These editor context menu entries pass true for a role and false for a magic weapon to the
    /// same auto-reference check.
    /// </summary>
    [ContextMenu("Role Auto Ref")]
    public void RoleAutoRef()
    {
        BoneSpecChecker.CheckAndAutoRef(this, true);
    }

    [ContextMenu("Fabao Auto Ref")]
    public void MagicWeaponAutoRef()
    {
        BoneSpecChecker.CheckAndAutoRef(this, false);
    }

    /// <summary>
    /// MirrorSkeleton receives these list instances themselves, so runtime edits to them reach the
    /// mirroring directly.
    /// </summary>
    public List<CentralBone> _CentralBones = new List<CentralBone>();
    public List<SwappedBone> _swappedBones = new List<SwappedBone>();
}
