/*
 * Drives one magic weapon skill cast as a per-frame state machine that moves either the weapon
 * model or the avatar along a list of waypoints and back. The constructor picks the animation
 * data, Prepare builds the waypoints and first step, and SetMoveAnim hands over the animation
 * states. Update is then called each frame and returns a Retcode naming the phase that just ended:
 * release event (weapon types), pre-cast animation, outward move, attack and hide, post-cast
 * delay, return move, then AllDone. Dispose releases the animation states.
 */
using UnityEngine;
using System.Collections.Generic;
using ArtSharedDll;

public class MagicWeaponAnimator
{
    /// <summary>
    /// Update returns at most one of these per call; over a cast the non-None codes first appear in
    /// declaration order, and ReleaseMagicWeapon is returned only for the Weapon_ types.
    /// </summary>
    public enum Retcode
    {
        None,
        ReleaseMagicWeapon,
        PreCastAnimFinished,
        PreMoveFinished,
        AttackAndHideFinished,
        PostMoveFinished,
        AllDone,
    }

    /// <summary>
    /// Appearance ID marking a placeholder weapon; when the weapon carries it, the avatar's own
    /// animation data is used instead.
    /// </summary>
    public const string DUMMY_MW_NAME = "dummy";

    public AvatarAppearance avatarApp { get; private set; }
    public AvatarAppearance mwApp { get; private set; }
    public VisualSkillInfo skillInfo { get; private set; }
    public MagicWeaponAnimData mwAnimData { get; private set; }
    /// <summary>
    /// Events produced by the most recent animation state update, or null when there were none.
    /// </summary>
    public List<TimeLineEvent> soList { get; private set; }
    public CombinedAnimationState avatarState { get; set; }
    public CombinedAnimationState mwState { get; set; }

    /// <summary>
    /// 前置移动起点最近的判定点移动时长
    /// </summary>
    public float PreMoveLen { get { return mPreMoveLen; } }
    /// <summary>
    /// Remaining time in seconds of the current return segment; like PreMoveLen it counts down by
    /// dt, not by distance.
    /// </summary>
    public float PostMoveLen { get { return mPostMoveLen; } }

    private Transform mTargetTf;
    /// <summary>
    /// Waypoints in the moving transform's parent space: index 0 is its start and the last entry
    /// the furthest point; the outward move walks up the list and the return move walks back down.
    /// </summary>
    private List<Vector3> posList = new List<Vector3>();
    /// <summary>
    /// 主角站位
    /// </summary>
    private Vector3 mMainCharOriginPos = new Vector3();
    /// <summary>
    /// 目标敌人的距离
    /// </summary>
    private Vector3 mTargetWorldPos = new Vector3();
    private bool IsPreCastAnimEnd = false;
    /// <summary>
    /// Set once the avatar state first yields events; for weapon types that moment releases the
    /// weapon.
    /// </summary>
    private bool IsMWAnimTriggered = false;
    /// <summary>
    /// 前置移动开始点
    /// </summary>
    private int mPrePosIdx = 0;
    /// <summary>
    /// 后置移动开始点
    /// </summary>
    private int mPostPosIdx = 0;

    // speed of move
    private float mPreSpeed = 0f;
    /// <summary>
    /// Units per second along a segment; SetMoveAnim may rescale both.
    /// </summary>
    private float mPostSpeed = 0f;
    // length left
    private float mPreMoveLen = 0f;
    /// <summary>
    /// These hold seconds, not distance: segment length divided by speed, counted down by dt each
    /// frame.
    /// </summary>
    private float mPostMoveLen = 0f;
    // timer
    private float mPostDelay = 0f;
    /// <summary>
    /// Seconds until the moving model's renderers are hidden in the attack phase; a value of zero
    /// or less skips hiding.
    /// </summary>
    private float mHideStartTime = 0f;
    /// <summary>
    /// Seconds the attack phase lasts after hiding; it turns negative when the phase is over, which
    /// IsMidUpdateFinished checks.
    /// </summary>
    private float mHideDuration = 0f;
    // direction of movement
    private Vector3 mMoveDir = Vector3.zero;

    /// <summary>
    /// The main character origin is kept for the multi-target melee case, which takes its y and z
    /// from it.
    /// </summary>
    public MagicWeaponAnimator(AvatarAppearance avatar, AvatarAppearance mw, VisualSkillInfo skill, Vector3 mainCharOriginPos)
    {
        avatarApp = avatar;
        mwApp = mw;
        //  为弓箭类法宝需要向上跳一个高度，因此为法宝设置了不同的跳跃位置偏移，由此使得的Prefab需要能够区分需要真正调用的数据，导致了这里的逻辑变化
        mwAnimData = (mw != null && mw._appData.ID != DUMMY_MW_NAME) ? mw._appData.mwAnimData : avatar._appData.mwAnimData;
        skillInfo = skill;

        mMainCharOriginPos = mainCharOriginPos;
    }

    /// <summary>
    /// Must run before Update, since it fills the waypoints and resets every timer and flag; ranged
    /// types ignore the targets, melee types pick a destination from them.
    /// </summary>
    public void Prepare(Transform[] targetTf)
    {
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Avatar_Ranged:
                {
                    PrepareImpl(Vector3.zero);
                }
                break;

            case MWAnimType.Weapon_Melee:
            case MWAnimType.Avatar_Melee:
                {
                    // Needs at least nine slots, read as three groups of three; each group adds
                    // only its middle slot when that is set, otherwise every set slot in it, and
                    // the average x becomes the destination.
                    if (mwAnimData.multiAvatarAsMoveTarget)
                    {
                        float x = 0f;
                        int counter = 0;
                        for (int k = 0; k < 3; ++k)
                        {
                            if (targetTf[k * 3 + 1] != null)
                            {
                                x += targetTf[k * 3 + 1].TransformPoint(mwAnimData.moveTargetOffset).x;
                                counter++;
                            }
                            else
                            {
                                for (int j = 0; j < 3; ++j)
                                {
                                    int idx = k * 3 + j;
                                    if (targetTf[idx] != null)
                                    {
                                        x += targetTf[idx].TransformPoint(mwAnimData.moveTargetOffset).x;
                                        counter++;
                                    }
                                }
                            }
                        }
                        // Example: group 0 middle at x=2, group 1 middle empty with slots 3 and 5
                        // at x=4 and 6, group 2 empty gives (2+4+6)/3 = 4, with y from the origin
                        // plus the offset's y and z from the origin. With no targets at all the
                        // destination is the world origin.
                        mTargetWorldPos = counter > 0 ? new Vector3(x / counter, mMainCharOriginPos.y + mwAnimData.moveTargetOffset.y, mMainCharOriginPos.z) : Vector3.zero;
                        PrepareImpl(mTargetWorldPos);
                    }
                    else
                    {
                        // Uses the first non-null target; if every entry is null, PrepareImpl is
                        // not called and the previous waypoints and timers stay as they were.
                        for (int i = 0; i < targetTf.Length; ++i)
                        {
                            if (targetTf[i] != null)
                            {
                                mTargetWorldPos = targetTf[i].TransformPoint(mwAnimData.moveTargetOffset);
                                PrepareImpl(mTargetWorldPos);
                                break;
                            }
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The waypoint list must exist before the indices and first outward step are computed from it;
    /// the return index starts at the last waypoint.
    /// </summary>
    private void PrepareImpl(Vector3 targetWorldPos)
    {
        CalcPositionList(targetWorldPos);
        mPrePosIdx = 0;
        mPostPosIdx = posList.Count - 1;

        mPreSpeed = mwAnimData.preMoveSpeed;
        mPostSpeed = mwAnimData.postMoveSpeed;

        mPreMoveLen = mPostMoveLen = 0;
        mPostDelay = mwAnimData.postCastDelay;
        mHideStartTime = mwAnimData.hideTime;
        mHideDuration = mwAnimData.hideDuration;
        mMoveDir = Vector3.zero;

        soList = null;
        IsPreCastAnimEnd = false;
        IsMWAnimTriggered = false;

        // Fills mMoveDir and mPreMoveLen for the first outward segment.
        CalcCurStepMovementData(true);
    }

    public void SetMoveAnim(bool magicWeapon, CombinedAnimationState moveState)
    {
        // Rescales speeds so a segment lasts as long as the move animation: time times speed gives
        // the segment distance, so new speed = distance × configured speed ÷ animation length.
        // Example: distance 6, preMoveSpeed 1, animation 2 s gives 3 units/s. The return step is
        // computed first so its time exists, and the final outward-step call restores mMoveDir to
        // the outward direction.
        if (mwAnimData.adjustMoveLenByMoveAnimLen)
        {
            CalcCurStepMovementData(false);
            mPreSpeed = mPreMoveLen * mPreSpeed * mwAnimData.preMoveSpeed / moveState.AnimLength;
            mPostSpeed = mPostMoveLen * mPostSpeed * mwAnimData.postMoveSpeed / moveState.AnimLength;
        }
        CalcCurStepMovementData(true);
        // The state is stored for the weapon or the avatar, and Dispose later releases whichever
        // was set.
        if (magicWeapon)
        {
            mwState = moveState;
        }
        else
        {
            avatarState = moveState;
        }
    }

    /// <summary>
    /// Disposes and clears both states; calling it again does nothing, as cleared states are
    /// skipped.
    /// </summary>
    public void Dispose()
    {
        if (avatarState != null)
        {
            avatarState.Dispose();
            avatarState = null;
        }
        if (mwState != null)
        {
            mwState.Dispose();
            mwState = null;
        }
    }

    /// <summary>
    /// Advances the avatar state on every call before any phase logic; avatar types rely on this,
    /// since MidUpdate waits on that state without updating it. Each call returns at most one code,
    /// so every phase change takes its own frame.
    /// </summary>
    public Retcode Update(float dt)
    {
        soList = avatarState != null ? avatarState.Update(dt) : null;
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Weapon_Melee:
                {
                    if (!IsMWAnimTriggered)
                    {
                        // The first non-null event list marks the release moment; it is cleared,
                        // so the caller sees null alongside ReleaseMagicWeapon.
                        if (soList != null)
                        {
                            IsMWAnimTriggered = true;
                            soList = null;
                            return Retcode.ReleaseMagicWeapon;
                        }
                        return Retcode.None;
                    }
                    else if (!IsPreCastAnimEnd)
                    {
                        // The pre-cast wait ends at once when no pre-cast animation is named or no
                        // weapon state has been set.
                        if (string.IsNullOrEmpty(mwAnimData.preCastAnimName) || mwState == null || mwState.IsFinished())
                        {
                            IsPreCastAnimEnd = true;
                            return Retcode.PreCastAnimFinished;
                        }
                        return Retcode.None;
                    }
                }
                // Once the pre-cast flag is set, control falls through to the move phases below.
                break;

            case MWAnimType.Avatar_Ranged:
            case MWAnimType.Avatar_Melee:
                {
                    if (!IsPreCastAnimEnd)
                    {
                        if (string.IsNullOrEmpty(mwAnimData.preCastAnimName) || avatarState == null || avatarState.IsFinished())
                        {
                            IsPreCastAnimEnd = true;
                            return Retcode.PreCastAnimFinished;
                        }
                        return Retcode.None;
                    }
                }
                break;
        }

        // Phases are tested in order on each call; a finished phase's predicate stays true, so
        // control moves on to the next one.
        if (!IsPreMoveFinished)
        {
            return PreUpdate(dt) ? Retcode.PreMoveFinished : Retcode.None;
        }
        if (!IsMidUpdateFinished)
        {
            return MidUpdate(dt) ? Retcode.AttackAndHideFinished : Retcode.None;
        }
        // Counts down the post-cast delay between the attack phase and the return move; it returns
        // None even on the frame the delay runs out.
        if (mPostDelay > 0f)
        {
            mPostDelay -= dt;
            return Retcode.None;
        }
        if (!IsPostMoveFinished)
        {
            return PostUpdate(dt) ? Retcode.PostMoveFinished : Retcode.None;
        }

        return Retcode.AllDone;
    }

    #region Move

    /// <summary>
    /// Counts down the segment time and moves the transform by speed × dt along the normalised
    /// direction, without snapping to intermediate waypoints. When the time runs out it starts the
    /// next segment, or after the last one prepares the first return segment and reports
    /// completion.
    /// </summary>
    private bool PreUpdate(float dt)
    {
        mPreMoveLen -= dt;
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Weapon_Melee:
            case MWAnimType.Avatar_Ranged:
            case MWAnimType.Avatar_Melee:
                mTargetTf.localPosition += mPreSpeed * dt * mMoveDir;
                break;
            default:
                break;
        }
        if (mPreMoveLen < 0f)
        {
            // Example with three waypoints: the index goes 0→1 and a new segment starts; then 1→2
            // fails 2+1<3, so the outward move ends.
            mPrePosIdx++;
            if (mPrePosIdx + 1 < posList.Count)
            {
                CalcCurStepMovementData(true);
            }
            else
            {
                // Sets up the return move's first segment, from the last waypoint toward the one
                // before it.
                CalcCurStepMovementData(false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Weapon types advance the weapon state here; avatar types use the state Update already
    /// advanced. The hide timer counts down first and hides the renderers when it reaches zero,
    /// then the hide duration counts down.
    /// </summary>
    private bool MidUpdate(float dt)
    {
        CombinedAnimationState targetState = null;
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Weapon_Melee:
                targetState = mwState;
                if (!targetState.IsAnimationAndEventsFinished())
                {
                    soList = targetState.Update(dt);
                }
                break;
            case MWAnimType.Avatar_Ranged:
            case MWAnimType.Avatar_Melee:
                targetState = avatarState;
                break;
            default:
                break;
        }
        if (mHideStartTime > 0f)
        {
            mHideStartTime -= dt;
            if (mHideStartTime <= 0f)
            {
                SetVisible(false);
                mHideStartTime = 0f;
            }
            return false;
        }
        else
        {
            mHideDuration -= dt;
            // Once the duration is spent, the phase ends only if the state's animation and events
            // are finished; otherwise the duration is clamped to zero so IsMidUpdateFinished stays
            // false and the check repeats next frame.
            if (mHideDuration < 0f)
            {
                if (targetState.IsAnimationAndEventsFinished())
                {
                    return true;
                }
                mHideDuration = 0f;
            }
        }
        return false;
    }

    /// <summary>
    /// Weapon types move back along each segment in reverse; avatar types force the time to -1, so
    /// each call steps one waypoint back without moving and the avatar jumps to the start once
    /// index 0 is reached.
    /// </summary>
    private bool PostUpdate(float dt)
    {
        mPostMoveLen -= dt;
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Weapon_Melee:
                mTargetTf.localPosition += mPostSpeed * dt * mMoveDir;
                break;
            case MWAnimType.Avatar_Ranged:  //  Ranged的法宝类型主角位置并不偏移
            case MWAnimType.Avatar_Melee:
                mPostMoveLen = -1f;
                break;
            default:
                break;
        }
        if (mPostMoveLen < 0f)
        {
            mPostPosIdx--;
            if (mPostPosIdx - 1 >= 0)
            {
                CalcCurStepMovementData(false);
            }
            else
            {
                // Renderers are shown again and the transform is put exactly on its starting local
                // position, removing any drift from the per-frame moves.
                SetVisible(true);
                mTargetTf.localPosition = posList[0];
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only once the last index is reached and its time has run out; a single-waypoint list
    /// finishes after one PreUpdate call.
    /// </summary>
    private bool IsPreMoveFinished { get { return mPrePosIdx >= posList.Count - 1 && mPreMoveLen < 0f; } }
    private bool IsPostMoveFinished { get { return mPostPosIdx <= 0 && mPostMoveLen < 0; } }
    /// <summary>
    /// Negative only once MidUpdate has finished; MidUpdate clamps it back to zero while the
    /// animation is still running.
    /// </summary>
    private bool IsMidUpdateFinished { get { return mHideDuration < 0f; } }

    /// <summary>
    /// Computes direction and time of the current segment: outward from mPrePosIdx to the next
    /// waypoint, return from mPostPosIdx to the previous one. Example: length 4 at speed 2 takes 2
    /// seconds. Zero speed gives infinity, or NaN for a zero-length segment; either is logged and
    /// replaced by 0 so the segment ends next frame. With no segment left, time and direction are
    /// zeroed.
    /// </summary>
    private void CalcCurStepMovementData(bool preMove)
    {
        if (preMove)
        {
            if (mPrePosIdx + 1 < posList.Count)
            {
                mMoveDir = posList[mPrePosIdx + 1] - posList[mPrePosIdx];
                mPreMoveLen = mMoveDir.magnitude / mPreSpeed;
                if (float.IsNaN(mPreMoveLen) || float.IsPositiveInfinity(mPreMoveLen))
                {
                    LogWrapper.LogWarning(mPrePosIdx, posList.Count, "Invalid PreAnimLen, please check your 'position offset' or 'speed' value?");
                    mPreMoveLen = 0f; //  限制非常大的数值
                }
                // Normalised after the time is computed, since the time uses the raw length; a
                // zero vector normalises to zero.
                mMoveDir.Normalize();
            }
            else
            {
                mPreMoveLen = 0;
                mMoveDir = Vector3.zero;
            }
        }
        else
        {
            if (mPostPosIdx - 1 >= 0)
            {
                mMoveDir = posList[mPostPosIdx - 1] - posList[mPostPosIdx];
                mPostMoveLen = mMoveDir.magnitude / mPostSpeed;
                if (float.IsNaN(mPostMoveLen) || float.IsPositiveInfinity(mPostMoveLen))
                {
                    LogWrapper.LogWarning("Invalid PostAnimLen, please check your 'position offset' or 'speed' value?");
                    mPostMoveLen = 0f; //  限制非常大的数值
                }
                mMoveDir.Normalize();
            }
            else
            {
                mPostMoveLen = 0;
                mMoveDir = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Waypoints are kept in the parent's local space so they can be assigned to localPosition.
    /// Ranged types add each configured offset measured in the moving transform's own space at the
    /// time of Prepare; melee types add one point, the destination. The moving transform needs a
    /// parent.
    /// </summary>
    private void CalcPositionList(Vector3 targetWorldPos)
    {
        posList.Clear();
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
                {
                    mTargetTf = mwApp.transform;
                    posList.Add(mTargetTf.localPosition);
                    for (int i = 0; i < mwAnimData.posOffsetList.Count; ++i)
                    {
                        // Offset goes to world space through the transform itself, then from world
                        // into the parent's space.
                        posList.Add(mTargetTf.parent.InverseTransformPoint(mTargetTf.TransformPoint(mwAnimData.posOffsetList[i])));
                    }
                }
                break;

            case MWAnimType.Weapon_Melee:
                {
                    mTargetTf = mwApp.transform;
                    posList.Add(mTargetTf.localPosition);
                    posList.Add(mTargetTf.parent.InverseTransformPoint(targetWorldPos));
                }
                break;

            case MWAnimType.Avatar_Ranged:
                {
                    mTargetTf = avatarApp.transform;
                    posList.Add(mTargetTf.localPosition);

                    for (int i = 0; i < mwAnimData.posOffsetList.Count; ++i)
                    {
                        posList.Add(mTargetTf.parent.InverseTransformPoint(mTargetTf.TransformPoint(mwAnimData.posOffsetList[i])));
                    }
                }
                break;

            case MWAnimType.Avatar_Melee:
                {
                    mTargetTf = avatarApp.transform;
                    posList.Add(mTargetTf.localPosition);
                    posList.Add(mTargetTf.parent.InverseTransformPoint(targetWorldPos));
                }
                break;

            default:
                // An unknown type leaves the list empty and the moving transform unchanged.
                LogWrapper.LogError("Bad magic weapon animator type: " + mwAnimData.animType);
                break;
        }
    }

    /// <summary>
    /// Toggles every Renderer under the weapon or the avatar, whichever this type moves;
    /// GetComponentsInChildren without arguments skips inactive children, so those keep their
    /// state.
    /// </summary>
    void SetVisible(bool visible)
    {
        Renderer[] r;
        switch (mwAnimData.animType)
        {
            case MWAnimType.Weapon_Ranged:
            case MWAnimType.Weapon_Melee:
                if (mwApp != null)
                {
                    r = mwApp.GetComponentsInChildren<Renderer>();
                    for (int i = 0, em = r != null ? r.Length : 0; i < em; ++i)
                    {
                        r[i].enabled = visible;
                    }
                }
                break;
            case MWAnimType.Avatar_Ranged:
            case MWAnimType.Avatar_Melee:
                if (avatarApp != null)
                {
                    r = avatarApp.GetComponentsInChildren<Renderer>();
                    for (int i = 0, em = r != null ? r.Length : 0; i < em; ++i)
                    {
                        r[i].enabled = visible;
                    }
                }
                break;
            default:
                break;
        }
    }

    #endregion
}
