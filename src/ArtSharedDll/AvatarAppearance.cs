/*
 * Drives the visuals of one avatar. Init finds the skeleton mirror components, scales the model,
 * builds a bone-name-to-Transform map, spawns persistent effects, applies an optional extra
 * texture, and creates the shadow and alpha controller. Playing a combined animation stops the
 * previous one and wraps the raw Animation clip in a CombinedAnimationState. UpdateAvatar advances
 * that state and returns its fired timeline events, which callers can pass to CreateEffect to
 * spawn effects attached through the bone map. Animation effects, persistent avatar effects and
 * buffs sit in three separate containers that are paused, resumed, updated and disposed together.
 * Most members rely on fields that only Init assigns.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityExtension;

namespace ArtSharedDll
{
    public class AvatarAppearance : MonoBehaviour
    {
        /// <summary>
        /// Name of the helper child inserted under swapped left/right bones. Init skips transforms
        /// with this name so that the bone map holds only real bones.
        /// </summary>
        public const string sIntermediateNodeName = "IntermediateNode";
        /// <summary>
        /// Key under which the parent appearance's transform is stored in the bone map, so effects
        /// can attach to the parent by name.
        /// </summary>
        public const string ParentAppearanceNodeName = "__ParentAppearanceNode__";

        public AvatarAppearanceData _appData;
        private static Transform mSkillSystemWorldRootNode;
        /// <summary>
        /// Lazily creates one scene-level root shared by all skill sub-objects. Unity's overloaded
        /// null check treats a destroyed object as null, so a fresh root is built if the old one
        /// was destroyed.
        /// </summary>
        public static Transform SkillSystemWorldRootNode
        {
            get
            {
                if (mSkillSystemWorldRootNode != null) return mSkillSystemWorldRootNode;
                else
                {
                    mSkillSystemWorldRootNode = new GameObject().transform;
                    mSkillSystemWorldRootNode.name = "SkillSystemWorldRootNode";
                    mSkillSystemWorldRootNode.ClearLocal(true);
                    return mSkillSystemWorldRootNode;
                }
            }
        }
        private Transform mRootBone; //角色模型体下第一个被找到的"Bip01"
        private MirrorSkeleton _skeletonCtrl;
        private SkeletonMirrorData _skeletonDataCtrl;
        public Animation _avatarAnimation;

        private CombinedAnimationState mCombinedAnimState;

        private Material mAvatarMaterial;

        public AvatarAlphaCtrl mAlphaCtrl;

        private AvatarAppearance mParentAppearance;

        private BatchEffectController mAnimEffectsController = new BatchEffectController();
        private BatchEffectController mAvatarEffectsContrller = new BatchEffectController();
        private BatchVisualBuffController mBatchBuffController = new BatchVisualBuffController();

        /// <summary>
        /// Filled by Init from the animated hierarchy. When two transforms share a name, the first
        /// one found is kept and the later one is only logged.
        /// </summary>
        private Dictionary<string, Transform> mBones = new Dictionary<string, Transform>();

        /// <summary>
        /// Forwards to the MirrorSkeleton found in Init. Before Init, _skeletonCtrl is null, so
        /// both the getter and the setter throw.
        /// </summary>
        public bool mirrorEnabled
        {
            get { return _skeletonCtrl.enabled; }
            set { _skeletonCtrl.enabled = value; }
        }

        /// <summary>
        /// Order is left hand, right hand, then weapon.
        /// </summary>
        public Transform[] dummyTfAtkArray { get; private set; }
        public Transform dummyTfFabao { get; private set; }
        public Transform dummyTfTop { get; private set; }
        public Transform dummyTfBody { get; private set; }
        public Transform dummyTfFoot { get; private set; }

        public Transform shadowTf { get; set; }

        /// <summary>
        /// Order matters here. mirrorEnabled and mBones must be ready before SpawnEffect passes
        /// them to effects. InitShadow must run before InitAlphaCtrl, which reads the shadow's
        /// MeshRenderer.
        /// </summary>
        public void Init(AvatarAppearanceData appData, bool mirror, AvatarAppearance parentApp)
        {
            _skeletonCtrl = GetComponentInChildren<MirrorSkeleton>();
            _skeletonDataCtrl = GetComponentInChildren<SkeletonMirrorData>();
            mirrorEnabled = mirror;

            mParentAppearance = parentApp;

            dummyTfFabao = _skeletonDataCtrl._dummyFabao;
            // The foot dummy is the transform carrying SkeletonMirrorData itself, not a separate
            // dummy node.
            dummyTfFoot = _skeletonDataCtrl.transform;
            dummyTfBody = _skeletonDataCtrl._dummyHit;
            dummyTfTop = _skeletonDataCtrl._dummyTop;
            dummyTfAtkArray = new Transform[] { _skeletonDataCtrl._dummyLeftHand, _skeletonDataCtrl._dummyRightHand, _skeletonDataCtrl._dummyWeapon };

            _appData = appData;
            _avatarAnimation = GetComponentInChildren<Animation>();
            // Uniform scale on the root. Children inherit it, including the shadow parented later:
            // avatarScale 1.5 with shadowScale 2 gives a shadow world scale of 3.
            transform.localScale = new Vector3(_appData.avatarScale, _appData.avatarScale, _appData.avatarScale);

            SkinnedMeshRenderer avatarRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            // Renderer.material returns a per-renderer material instance, so texture and alpha
            // changes affect only this avatar.
            if (avatarRenderer != null) mAvatarMaterial = avatarRenderer.material; // set super high chance to get the main instance
            else LogWrapper.LogWarning("can't find material for avatar " + name);

            // Clearing lets a repeated Init rebuild the map. The parent entry is added before any
            // bone.
            mBones.Clear();
            if (mParentAppearance != null) mBones.Add(ParentAppearanceNodeName, mParentAppearance.transform);
            // The result includes the Animation's own object, which the name check below excludes
            // from the map. It can still be chosen as the root bone.
            Transform[] transfList = _avatarAnimation.gameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transfList.Length; ++i)
            {
                if (transfList[i].name != _avatarAnimation.name && transfList[i].name != sIntermediateNodeName)
                {
                    if (mBones.ContainsKey(transfList[i].name))
                    {
                        LogWrapper.LogWarning(string.Format("appearance {0} has multiple bones named {1}", name, transfList[i].name));
                    }
                    else
                        mBones.Add(transfList[i].name, transfList[i]);
                }

                // root is the "Bip01" bone ever found
                if (mRootBone == null && transfList[i].name == "Bip01")
                    mRootBone = transfList[i];
            }
            // Only a warning; without a root bone, SyncShadowWithRootBone leaves the shadow where
            // it is.
            if (mRootBone == null) LogWrapper.LogWarning(string.Format("root bone not found in {0}", name));

            SpawnEffect();
            SetExtraTexture();
            InitShadow();
            InitAlphaCtrl(avatarRenderer);
        }

        private void InitAlphaCtrl(Renderer avatarRenderer)
        {
            // On a repeated Init the existing controller is only reset and keeps the material and
            // renderers it was first given.
            if (mAlphaCtrl != null)
            {
                mAlphaCtrl.Reset();
            }
            else
            {
                mAlphaCtrl = new AvatarAlphaCtrl();
                mAlphaCtrl.Init(mAvatarMaterial, avatarRenderer, shadowTf.GetComponent<MeshRenderer>());
            }
        }

        public void StartAlphaFade()
        {
            mAlphaCtrl.Play();
        }

        public void StopAlphaFade()
        {
            mAlphaCtrl.Reset();
        }

        private void InitShadow()
        {
            if (shadowTf != null) return;
            // The prefab is loaded only when no shadow exists, including one assigned from outside
            // through shadowTf.
            GameObject go = Instantiate(Resources.Load("Misc/Prefab/Prefab_CharShadow")) as GameObject;
            shadowTf = go.transform;
            shadowTf.parent = this.transform;
            shadowTf.localPosition = Vector3.zero;
            shadowTf.localScale = new Vector3(_appData.shadowScale, _appData.shadowScale, _appData.shadowScale);
        }

        public void SetShadowVisible(bool v)
        {
            shadowTf.gameObject.SetActive(v);
        }

        public void SetModelWorldDirection(Vector3 dir)
        {
            // Rotates the Animation's object, not this root, so the root and the shadow keep their
            // orientation.
            _avatarAnimation.transform.forward = dir;
        }

        private void SetExtraTexture()
        {
            // Does nothing when there is no material or no texture name.
            if (mAvatarMaterial == null || string.IsNullOrEmpty(_appData.extraTexture)) return;

            Texture2D tex = ResourceManagerHolder.Instance.GetResource("AvatarExtraTex/" + _appData.extraTexture) as Texture2D;
            if (tex == null) 
            {
                LogWrapper.LogError("loaded appearance extra texture is null : " + _appData.extraTexture);
                return;
            }
            mAvatarMaterial.mainTexture = tex;
        }

        private void SpawnEffect()
        {
            if (_appData == null) return;

            // Each entry becomes a persistent effect in the avatar-effects container.
            // StopCurrentAnimation does not clear that container, so these effects outlive
            // animation changes.
            for (int i = 0; i < _appData.AvatarFxList.Count; ++i)
            {
                mAvatarEffectsContrller.Add(EffectFactory.CreateEffect(_appData.AvatarFxList[i], transform, mBones, mirrorEnabled));
            }
        }

        public CombinedAnimationClip GetCombinedAnimation(string animName)
        {
            for (int i = 0; i < _appData.AnimClips.Count; ++i)
            {
                CombinedAnimationClip cclip = _appData.AnimClips[i];
                // The first case-insensitive match wins: "Attack" finds a clip named "attack".
                if (cclip.animName.Equals(animName, StringComparison.OrdinalIgnoreCase)) return cclip;
            }

            LogWrapper.LogWarning(string.Format("can't find combined Animation {0} in {1}", animName, _appData.AvatarPrefab));
            return null;
        }

        public CombinedAnimationState PlayConbinedAnimation(string combinedAnimName)
        {
            CombinedAnimationClip cclip = GetCombinedAnimation(combinedAnimName);
            return PlayConbinedAnimation(cclip);
        }

        public CombinedAnimationState PlayConbinedAnimation(CombinedAnimationClip ca, VisualSkillInfo visualSkill = null, float maxLen = float.MaxValue, float forceLen = -1)
        {
            if (ca == null)
            {
                LogWrapper.LogWarning("combined animation is null, can't be played");
                return null;
            }
            else
            {
                // Stopping first disposes the previous state and its animation effects before the
                // new clip starts.
                StopCurrentAnimation();

                AnimationState astate = _avatarAnimation[ca.rawClipName];
                if (astate != null)
                {
                    _avatarAnimation.Play(ca.rawClipName);
                    // Non-looping clips are clamped so they hold their last frame until the
                    // combined state ends. Looping clips keep their loop mode.
                    if (astate.wrapMode != WrapMode.Loop)
                        astate.wrapMode = WrapMode.ClampForever;
                }
                else LogWrapper.LogWarning(string.Format("raw clip {0} is not found in {1}", ca.rawClipName, _appData.AvatarPrefab));

                // A state is created even when the raw clip is missing. forceLen applies only to
                // an existing non-looping clip; otherwise -1 is passed.
                mCombinedAnimState = new CombinedAnimationState(this, astate, ca, visualSkill, maxLen, astate != null && astate.wrapMode != WrapMode.Loop ? forceLen : -1);
                return mCombinedAnimState;
            }
        }

        public CombinedAnimationState PlaySkill(VisualSkillInfo skill, float maxLen = float.MaxValue)
        {
            CombinedAnimationClip ca = GetCombinedAnimation(skill.combinedAnimationClip);
            if (ca == null)
            {
                LogWrapper.LogWarning(string.Format("combined animation {0} for avatar {1} is not found", skill.combinedAnimationClip, _appData.AvatarPrefab));
                return null;
            }
            return PlayConbinedAnimation(ca, skill, maxLen);
        }

        public void StopCurrentAnimation()
        {
            if (mCombinedAnimState != null) mCombinedAnimState.Dispose();
            mCombinedAnimState = null;

            // Only animation-spawned effects are cleared here; persistent avatar effects and buffs
            // remain.
            mAnimEffectsController.Dispose();

            _avatarAnimation.Stop();
        }

        /// <summary>
        /// Returns the events fired this frame, or null when animation is skipped or nothing is
        /// playing. Effects, buffs and alpha are updated on every call regardless of
        /// updateAnimation.
        /// </summary>
        public List<TimeLineEvent> UpdateAvatar(float dt, bool updateAnimation)
        {
            List<TimeLineEvent> res = null;

            if (updateAnimation && mCombinedAnimState != null)
            {
                res = mCombinedAnimState.Update(dt);
            }

            mAnimEffectsController.Update(dt);
            mAvatarEffectsContrller.Update(dt);

            mBatchBuffController.Update(dt);

            mAlphaCtrl.Update(dt);

            return res;
        }

        /// <summary>
        /// Only Effect-category events spawn anything. Each effect is attached through the bone map
        /// with the current mirror setting and stored with the animation effects, so the next
        /// animation stop removes it.
        /// </summary>
        public void CreateEffect(List<TimeLineEvent> evts)
        {
            if (evts == null) return;
            for (int i = 0; i < evts.Count; ++i)
            {
                if (evts[i].Catagory == TimeLineEventCatagory.Effect)
                {
                    EffectControllerBase ecb = EffectFactory.CreateEffect(TypeCaster.TypeCastWithCheck<EffectInfoBase>(evts[i]), this.transform, mBones, mirrorEnabled);
                    if (ecb != null) mAnimEffectsController.Add(ecb);
                    else LogWrapper.LogError(string.Format("effect in combined animation {0} can't be created", mCombinedAnimState.ClipName));
                }
            }
        }

        public void PauseAvatar()
        {
            if (mCombinedAnimState != null) mCombinedAnimState.Pause();
            mAnimEffectsController.Pause();
            mAvatarEffectsContrller.Pause();

            mBatchBuffController.Pause();
        }

        public void ResumeAvatar()
        {
            if (mCombinedAnimState != null) mCombinedAnimState.Resume();
            mAnimEffectsController.Resume();
            mAvatarEffectsContrller.Resume();

            mBatchBuffController.Resume();
        }

        public void RemoveAllEffect()
        {
            mAnimEffectsController.Dispose();
            mAvatarEffectsContrller.Dispose();

            mBatchBuffController.Dispose();
        }

        /// <summary>
        /// Foot and unknown types resolve to null. They fall back to this avatar's own transform,
        /// as does a Body or Top dummy that is unassigned.
        /// </summary>
        public Transform GetHitPartTransform(FxTarget hitPartType)
        {
            Transform tf = null;
            switch (hitPartType)
            {
                case FxTarget.Body:
                    tf = _skeletonDataCtrl._dummyHit;
                    break;
                case FxTarget.Foot:
                    tf = null;
                    break;
                case FxTarget.Top:
                    tf = _skeletonDataCtrl._dummyTop;
                    break;
                default:
                    tf = null;
                    break;
            }
            if (tf == null) tf = this.transform;
            return tf;
        }

        /// <summary>
        /// Optionally drops the two hand dummies; the order follows dictionary enumeration.
        /// </summary>
        public string[] GetAllBoneNames(bool exceptDummyHandBones)
        {
            List<string> res = new List<string>(mBones.Count);
            foreach (string k in mBones.Keys)
            {
                if (exceptDummyHandBones && (k == "dummy_left_hand" || k == "dummy_right_hand"))  continue;

                res.Add(k);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Returns null for an empty or unknown name. Bones flagged as swapped left or right are
        /// replaced by their intermediate node, and other bones are returned directly.
        /// </summary>
        public Transform GetAttachNodeUnderBone(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Transform tf = null;
            if (mBones.TryGetValue(name, out tf))
            {
                if (BoneSpecChecker.IsSwappedLeftBoneName(tf.name))
                {
                    tf = AddGetIntermediateNode(tf, mBones, true, mirrorEnabled);
                }
                else if (BoneSpecChecker.IsSwappedRightBoneName(tf.name))
                {
                    tf = AddGetIntermediateNode(tf, mBones, false, mirrorEnabled);
                }
                return tf;
            }
            else return null;
        }

        /// <summary>
        /// Reuses an existing intermediate child, refreshing its component's enabled flag.
        /// Otherwise it creates one linked to the opposite-side bone. If no counterpart is in the
        /// map, the new node is removed and the bone itself is returned.
        /// </summary>
        public static Transform AddGetIntermediateNode(Transform bone, Dictionary<string, Transform> bones, bool isLeft, bool needMirror)
        {
            Transform retV = bone;
            for (int i = 0; i < bone.childCount; ++i)
            {
                if (bone.GetChild(i).name == sIntermediateNodeName)
                {
                    retV = bone.GetChild(i);
                    // Assumes any existing intermediate node carries this component.
                    retV.GetComponent<EntityEffectOnSwapBoneIntermediateNode>().enabled = needMirror;
                    break;
                }
            }

            if (retV == bone)
            {
                GameObject go = new GameObject();
                go.name = sIntermediateNodeName;
                go.transform.SetParentAndClearLocal(bone, true);
                // get the other bone
                string tfName = "";
                // The counterpart is found by swapping the spaced side marker: "Bip01 L Hand"
                // becomes "Bip01 R Hand". A name without the marker stays unchanged.
                if (isLeft) tfName = bone.name.Replace(" L ", " R ");
                else tfName = bone.name.Replace(" R ", " L ");

                Transform target = null;
                bones.TryGetValue(tfName, out target);

                if (target != null)
                {
                    go.AddComponent<EntityEffectOnSwapBoneIntermediateNode>().Init(target, needMirror);
                    retV = go.transform;
                }
                else
                {
                    // not in a mirrored appearance
                    DestroyImmediate(go);
                }
            }
            return retV;
        }

        public void AddBuff(VisualBuffInfo buff, int buffInstId)
        {
            mBatchBuffController.Add(buffInstId, new VisualBuffCtrl(this, buff));
        }

        public void TriggerBuff(int buffInstId)
        {
            mBatchBuffController.Trigger(buffInstId);
        }

        public void RemoveBuff(int buffInstId)
        {
            mBatchBuffController.Remove(buffInstId);
        }

        /// <summary>
        /// Unity applies animation before LateUpdate, so the root bone position read here is final
        /// for the frame.
        /// </summary>
        private void LateUpdate()
        {
            SyncShadowWithRootBone();
        }

        private void SyncShadowWithRootBone()
        {
            if (mRootBone == null) return;
            Vector3 shadowPos = mRootBone.position;
            // The shadow follows the bone horizontally but stays at the root's height. For
            // example, bone (2, 1.2, 5) with root y 0 puts the shadow at (2, 0, 5).
            shadowPos.y = transform.position.y;
            shadowTf.position = shadowPos;
        }
    }
}
