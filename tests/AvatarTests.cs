using System.Collections.Generic;
using System.Linq;
using ArtSharedDll;
using UnityEngine;
using UnityExtension;
using Xunit;
using MissileSubType = ArtSharedDll.MissileSubObjectInfo.MissileSubType;

// One test for each of the jobs 1-7 and 15, run from their start in the preview scene.
public class AvatarTests : SceneTest
{
    internal static Transform Node(AvatarAppearance avatar, string name)
    {
        return avatar.transform.FindInChildren(name);
    }

    /// <summary>
    /// Compares with Vector3's == operator, with whatever tolerance that type gives it, and prints
    /// both vectors when they differ.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(expected == actual, expected + " != " + actual);
    }

    // Job 1: the updater registers, deserializes, initialises the avatar and updates it every frame
    [Fact]
    public void PreviewStartInitialisesAndUpdatesTheAvatar()
    {
        AvatarAppearanceData data = PreviewScene.CreateAvatarData();
        // With maxDuration cut to 0.5s, the aura made from AvatarFxList[0] should outlive one
        // 0.25s frame and be gone by the end of the second.
        data.AvatarFxList[0].maxDuration = 0.5f;
        AvatarAppearance avatar = StartPreview(data);
        Assert.IsType<MonoUpdater>(ResourceManagerHolder.Instance);
        Assert.Equal(2, data.AnimClips[1].events.Events.Count);
        Assert.Equal("dummy_weapon", avatar.dummyTfAtkArray[2].name);
        Assert.Equal("Prefab_CharShadow(Clone)", avatar.shadowTf.name);
        Assert.Same(avatar.transform, avatar.shadowTf.parent);
        Assert.Equal("Tex_Hero", avatar.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture.name);
        Transform aura = Node(avatar, "Bip01").FindChild("Fx_Aura(Clone)");
        EngineHost.RunFrame(0.25f);
        // Assert.True with == rather than Assert.Null: a destroyed Transform is still a live
        // reference, and only the engine Object's == operator reports it as null.
        Assert.True(aura != null);
        EngineHost.RunFrame(0.25f);
        Assert.True(aura == null);
    }

    // Job 2: the raw clip plays, the slash comes on its hand at 0.2s, the shake at 0.5s, all ends at 1s; a clip whose raw
    // clip is missing gives a state that is finished
    [Fact]
    public void CombinedAnimationPlaysItsClipAndTimeline()
    {
        AvatarAppearance avatar = StartPreview();
        CombinedAnimationState state = avatar.PlayConbinedAnimation("attack");
        Assert.Equal("Attack", state.ClipName);
        Transform hand = Node(avatar, "Bip01 R Hand");
        Animation camera = mCamera.GetComponent<Animation>();
        // After the first 0.125s frame the hand has no IntermediateNode yet; after the second
        // (0.25s in all) the slash due at 0.2s has been made under it.
        EngineHost.RunFrame(0.125f);
        Assert.Null(hand.FindChild("IntermediateNode"));
        EngineHost.RunFrame(0.125f);
        Assert.Equal("Fx_Slash(Clone)", hand.FindChild("IntermediateNode").GetChild(0).name);
        Assert.False(camera.isPlaying);
        // 0.25 + 0.25 = 0.5s reaches the shake time, so the camera's Animation starts; the clip
        // time is exactly 0.5 and is compared with Assert.Equal.
        EngineHost.RunFrame(0.25f);
        Assert.True(camera.isPlaying);
        Assert.Equal(0.5f, avatar._avatarAnimation["attack"].time);
        // 0.5 + 0.375 = 0.875s is still short of the 1s end; the last 0.125s step reaches 1s
        // exactly.
        EngineHost.RunFrame(0.375f);
        Assert.False(state.IsFinished());
        EngineHost.RunFrame(0.125f);
        Assert.True(state.IsFinished());
        Assert.True(state.IsAnimationAndEventsFinished());
        Assert.True(avatar.PlayConbinedAnimation(new CombinedAnimationClip { rawClipName = "run" }, null, float.MaxValue, 2f).IsFinished());
    }

    // Job 3: one event at each spawn point's create time for each sub-object of the skill; the ended clip is finished
    // with its events only once the last of them has come
    [Fact]
    public void SkillReturnsSubObjectEventsAtTheirCreateTimes()
    {
        AvatarAppearanceData data = PreviewScene.CreateAvatarData();
        List<SubObjSpawnTimePos> spawns = data.AnimClips[1].subObjTimePosList;
        // A second spawn point on the same clip, due at 0.6s, so each sub-object is expected to
        // get one event per spawn point.
        spawns.Add(new SubObjSpawnTimePos { parentBone = "dummy_top", createTime = 0.6f });
        AvatarAppearance avatar = StartPreview(data);
        VisualSkillInfo skill = PreviewScene.CreateSkill();
        skill.subObjList.missileSubObjList.Add(new MissileSubObjectInfo { sortId = 1 });
        // Deserialize runs after the missile is added, so SubObjects, against which the events are
        // compared, holds it as well.
        skill.Deserialize();
        CombinedAnimationState state = avatar.PlaySkill(skill);
        avatar._avatarAnimation["attack"].time = 1f;
        // Steps of 0.25s: nothing is expected at the first step, events for the preview's own
        // spawn point at the second, for the added 0.6s point at the third, and nothing at the
        // fourth; only after the third is the state finished with its events.
        Assert.Null(avatar.UpdateAvatar(0.25f, true));
        for (int i = 0; i < 2; ++i)
        {
            List<TimeLineEvent> evts = avatar.UpdateAvatar(0.25f, true);
            Assert.Equal(skill.subObjList.SubObjects, evts.Select(e => ((RuntimeSubObjInfo)e).subObjInfo));
            // spawns[i] ties the i-th batch of events to the i-th spawn point, so the preview's
            // own point, first in the list, must fire first.
            Assert.All(evts, e => Assert.Same(spawns[i], ((RuntimeSubObjInfo)e).subObjTimePos));
            Assert.Equal(i == 1, state.IsAnimationAndEventsFinished());
        }
        Assert.Null(avatar.UpdateAvatar(0.25f, true));
    }

    // Job 4: an entity effect on its bone ended by its lifetime, a camera shake ended with its clip
    [Fact]
    public void EffectFactoryMakesEffectsThatABatchEnds()
    {
        AvatarAppearance avatar = StartPreview();
        // Layer 8 set on the avatar is expected on the created effect as well.
        avatar.gameObject.layer = 8;
        Transform head = Node(avatar, "Bip01 Head");
        var bones = new Dictionary<string, Transform> { { "Bip01 Head", head } };
        BatchEffectController batch = new BatchEffectController();
        batch.Add(EffectFactory.CreateEffect(new EntityEffectInfo { resPath = "Fx_Hit", parentBone = "Bip01 Head", offsetPos = new Vector3(0f, 0.5f, 0f), maxDuration = 0.5f }, avatar.transform, bones, false));
        // The shake clip lasts 0.375s: still playing after one 0.25s frame, ended after the second
        // (0.5s), the same frame in which the 0.5s hit effect is gone.
        batch.Add(EffectFactory.CreateEffect(new ShakeEffectInfo { animationRes = new AnimationClip { name = "quake", length = 0.375f } }, avatar.transform, bones, false));
        Transform fx = head.FindChild("Fx_Hit(Clone)");
        Near(new Vector3(0f, 0.5f, 0f), fx.localPosition);
        Assert.Equal(8, fx.gameObject.layer);
        Animation camera = mCamera.GetComponent<Animation>();
        Assert.True(camera.isPlaying);
        EngineHost.RunFrame(0.25f);
        batch.Update(0.25f);
        Assert.True(fx != null && camera.isPlaying);
        EngineHost.RunFrame(0.25f);
        batch.Update(0.25f);
        Assert.True(fx == null);
        Assert.False(camera.isPlaying);
    }

    // Job 5: lasting effects while the buff is on, trigger effects for their lifetime, removal ends them
    [Fact]
    public void VisualBuffShowsTriggersAndGoes()
    {
        AvatarAppearance avatar = StartPreview();
        VisualBuffInfo buff = new VisualBuffInfo();
        // maxDuration 100 keeps the lasting effect alive through the test, so only RemoveBuff can
        // end it; the trigger effect's 0.5s runs out after the two 0.25s frames.
        buff.LastingFxList.Add(new EntityEffectInfo { resPath = "Fx_Aura", parentBone = "Bip01 Head", maxDuration = 100f });
        buff.TriggerFxList.Add(new EntityEffectInfo { resPath = "Fx_Hit", parentBone = "Bip01 L Hand", maxDuration = 0.5f });
        avatar.AddBuff(buff, 1);
        Transform lasting = Node(avatar, "Bip01 Head").FindChild("Fx_Aura(Clone)");
        avatar.TriggerBuff(1);
        // Trigger effects are expected under the hand's IntermediateNode, while the lasting one
        // hangs straight from the head bone.
        Transform hit = Node(avatar, "Bip01 L Hand").FindChild("IntermediateNode").FindChild("Fx_Hit(Clone)");
        EngineHost.RunFrame(0.25f);
        Assert.True(hit != null && lasting != null);
        EngineHost.RunFrame(0.25f);
        Assert.True(hit == null && lasting != null);
        avatar.RemoveBuff(1);
        Assert.True(lasting == null);
    }

    // Job 6: the avatar and its shadow fade out over 1s and hide; stopping shows them whole again
    [Fact]
    public void AlphaFadeHidesAndStopRestores()
    {
        AvatarAppearance avatar = StartPreview();
        Renderer body = avatar.GetComponentInChildren<SkinnedMeshRenderer>();
        Renderer shadow = avatar.shadowTf.GetComponent<MeshRenderer>();
        // A frame run before the fade starts checks that the alpha is untouched at 1.
        EngineHost.RunFrame(0.25f);
        Assert.Equal(1f, body.material.color.a);
        avatar.StartAlphaFade();
        EngineHost.RunFrame(0.25f);
        EngineHost.RunFrame(0.25f);
        // Two 0.25s frames are half of the 1s fade, so alpha 0.5; compared to 5 decimal places, as
        // the fade's arithmetic need not be exact in float.
        Assert.Equal(0.5f, body.material.color.a, 5);
        Assert.Equal(0.5f, shadow.material.color.a, 5);
        Assert.True(body.enabled && shadow.enabled);
        // The last 0.5s brings the total to 1s: alpha 0 and both renderers switched off.
        EngineHost.RunFrame(0.5f);
        Assert.Equal(0f, shadow.material.color.a);
        Assert.False(body.enabled || shadow.enabled);
        // StopAlphaFade is expected to restore at once, with no frame run after it.
        avatar.StopAlphaFade();
        Assert.Equal(1f, body.material.color.a);
        Assert.True(body.enabled && shadow.enabled);
    }

    // Job 7: bone names, hit parts, attach nodes (a swapped bone's follows its twin while mirrored, then goes back), direction, shadow
    [Fact]
    public void BonesAttachNodesDirectionAndShadow()
    {
        AvatarAppearance avatar = StartPreview();
        Assert.Equal(new[] { "Bip01", "Bip01 Spine", "Bip01 L Hand", "Bip01 R Hand", "dummy_weapon", "Bip01 Head", "dummy_top", "dummy_hit", "Bip01 L Thigh", "Bip01 R Thigh", "dummy_fabao", "Body" }, avatar.GetAllBoneNames(true));
        // Passing false is expected to give 14 names, two more than the 12 listed for true.
        Assert.Equal(14, avatar.GetAllBoneNames(false).Length);
        Assert.Equal("dummy_hit", avatar.GetHitPartTransform(FxTarget.Body).name);
        Assert.Equal("dummy_top", avatar.GetHitPartTransform(FxTarget.Top).name);
        Assert.Same(avatar.transform, avatar.GetHitPartTransform(FxTarget.Foot));
        Assert.Same(Node(avatar, "Bip01 Head"), avatar.GetAttachNodeUnderBone("Bip01 Head"));
        Assert.Null(avatar.GetAttachNodeUnderBone("Nope"));

        // The shadow is expected under Bip01 in x and z at height 0, and to keep following it
        // while SetShadowVisible(false) hides it; RunFrame(0f) runs the frame's updates without
        // moving time.
        Node(avatar, "Bip01").localPosition = new Vector3(0.5f, 1f, 0.25f);
        avatar.SetShadowVisible(false);
        EngineHost.RunFrame(0f);
        Near(new Vector3(0.5f, 0f, 0.25f), avatar.shadowTf.position);
        Assert.False(avatar.shadowTf.gameObject.activeSelf);
        avatar.SetModelWorldDirection(new Vector3(1f, 0f, 0f));
        // Setting the world direction (1,0,0) should turn the Model node's forward to match.
        Near(new Vector3(1f, 0f, 0f), Node(avatar, "Model").forward);

        Transform left = Node(avatar, "Bip01 L Hand"), right = Node(avatar, "Bip01 R Hand");
        Transform node = avatar.GetAttachNodeUnderBone("Bip01 L Hand");
        Assert.Equal("IntermediateNode", node.name);
        Assert.Same(left, node.parent);
        // Each position check follows a RunFrame(0f), so the node's placement is read after the
        // frame's updates.
        EngineHost.RunFrame(0f);
        Near(left.position, node.position);
        // While mirrored, the same node for the left hand is expected at the right hand's
        // position; once mirroring is off and the node is asked for again, it is back on the left
        // hand.
        avatar.mirrorEnabled = true;
        Assert.Same(node, avatar.GetAttachNodeUnderBone("Bip01 L Hand"));
        EngineHost.RunFrame(0f);
        Near(right.position, node.position);
        avatar.mirrorEnabled = false;
        avatar.GetAttachNodeUnderBone("Bip01 L Hand");
        EngineHost.RunFrame(0f);
        Near(left.position, node.position);
    }

    // Job 15: deserialized event and sub-object orders, exported resources, Obj2Path, hit target mappings
    [Fact]
    public void DataDeserializesExportsAndConverts()
    {
        AvatarAppearanceData data = PreviewScene.CreateAvatarData();
        TimeLineEffectContainer attack = data.AnimClips[1].events;
        // The expected order puts this 0.1s effect ahead of the clip's entity and shake effects,
        // although it sits in a list of its own.
        AvatarCtrlEffectInfo grow = new AvatarCtrlEffectInfo { triggerTime = 0.1f };
        attack.avatarCtrlEffectList.Add(grow);
        data.Deserialize();
        Assert.Equal(new TimeLineEvent[] { grow, attack.entityEffectList[0], attack.shakeEffectList[0] }, attack.Events);
        HashSet<string> res = new HashSet<string>();
        data.ExportEffectResources(ref res);
        // The set's enumeration is compared in this order with the two expected names.
        Assert.Equal(new[] { "Fx_Aura", "Fx_Slash" }, res);

        VisualSkillInfo skill = PreviewScene.CreateSkill();
        AriseSubObjectInfo arise = skill.subObjList.ariseSubObjList[0];
        arise.sortId = 1;
        MissileSubObjectInfo missile = new MissileSubObjectInfo();
        missile.mainFx.entityEffectList.Add(new EntityEffectInfo { resObj = new GameObject("Fx_Trail") });
        skill.subObjList.missileSubObjList.Add(missile);
        skill.Deserialize();
        // The missile, left at sortId 0, is expected ahead of the arise set to 1.
        Assert.Equal(new SubObjectInfoBase[] { missile, arise }, skill.subObjList.SubObjects);
        Assert.Single(arise.eventsAfterHit.Events);
        // The callback writes the GameObject's name as the path; with true, resObj is expected to
        // be cleared afterwards.
        missile.Obj2Path((GameObject go, ref string path) => path = go.name, true);
        Assert.Equal("Fx_Trail", missile.mainFx.entityEffectList[0].resPath);
        Assert.Null(missile.mainFx.entityEffectList[0].resObj);
        res.Clear();
        skill.ExportEffectResources(ref res);
        // The skill's export is expected to include Fx_Trail, the path Obj2Path just wrote, next
        // to Fx_Hit.
        Assert.Equal(new[] { "Fx_Hit", "Fx_Trail" }, res);

        Assert.Equal(SubObjTargetCountType.MultipleTargetBy1SubObj, new AriseSubObjectInfo { subType = AriseSubObjectInfo.AriseSubType.AoE }.TargetCountType());
        // Of these four missile sub-types, only OneOnOne maps to SingleTarget and only N_ON_N to
        // several sub-objects; AttackFrontRectangle and Chain, like an AoE arise, hit several
        // targets with one sub-object.
        Assert.Equal(new[] { SubObjTargetCountType.SingleTarget, SubObjTargetCountType.MultipleTargetBy1SubObj, SubObjTargetCountType.MultipleTargetByMultipleSubObj, SubObjTargetCountType.MultipleTargetBy1SubObj },
            new[] { MissileSubType.OneOnOne, MissileSubType.AttackFrontRectangle, MissileSubType.N_ON_N, MissileSubType.Chain }.Select(t => new MissileSubObjectInfo { subType = t }.TargetCountType()));
        Assert.Equal(FxTarget.Foot, new AriseSubObjectInfo { hitTarget = FxTarget.Foot }.ConvertHitFxPosTypeToHitTarget());
    }
}
