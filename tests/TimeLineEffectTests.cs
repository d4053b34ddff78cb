using System.Collections.Generic;
using System.Linq;
using ArtSharedDll;
using UnityEngine;
using Xunit;
using static AvatarTests;
using MirrorType = ArtSharedDll.EntityEffectInfo.EntityEffectMirrorType;

// The rules under the jobs: timelines, effect placement and mirroring, avatar scale effects, batches, error paths.
public class TimeLineEffectTests : SceneTest
{
    static EntityEffectInfo Fx(string res, float at, bool once = false)
    {
        // maxDuration 10 keeps every effect alive through a test, so the counts only grow.
        return new EntityEffectInfo { resPath = res, triggerTime = at, maxDuration = 10f, onlyTriggerOnce = once };
    }

    static CombinedAnimationClip Clip(string raw, float speed, params EntityEffectInfo[] fx)
    {
        CombinedAnimationClip clip = new CombinedAnimationClip { rawClipName = raw, speed = speed };
        clip.events.entityEffectList.AddRange(fx);
        clip.Deserialize();
        return clip;
    }

    static int Count(Component root, string name)
    {
        // GetComponentsInChildren without includeInactive skips inactive nodes, so only active
        // effects are counted.
        return root.GetComponentsInChildren<Transform>().Count(t => t.name == name);
    }

    // the clip's speed, stretched to forceLen or a shorter maxLen (a loop ignores forceLen), drives clip and timeline
    [Theory]
    [InlineData("attack", 1f, float.MaxValue, 2f, 0.5f)]
    [InlineData("attack", 2f, 0.5f, -1f, 4f)]
    [InlineData("attack", 2f, 4f, -1f, 2f)]
    [InlineData("idle", 1f, float.MaxValue, 2f, 1f)]
    public void PlaySpeedDrivesClipAndTimeline(string raw, float clipSpeed, float maxLen, float forceLen, float speed)
    {
        AvatarAppearance avatar = StartPreview();
        avatar.PlayConbinedAnimation(Clip(raw, clipSpeed, Fx("Fx_Hit", 0.5f)), null, maxLen, forceLen);
        Assert.Equal(speed, avatar._avatarAnimation[raw].speed, 5);
        // An event at timeline 0.5s fires at 0.5 / speed real seconds; the frames land 0.01s
        // before and 0.01s after it.
        EngineHost.RunFrame(0.5f / speed - 0.01f);
        Assert.Equal(0, Count(avatar, "Fx_Hit(Clone)"));
        EngineHost.RunFrame(0.02f);
        Assert.Equal(1, Count(avatar, "Fx_Hit(Clone)"));
    }

    // a loop restarts its timeline at the clip's leftover time; onlyTriggerOnce events don't fire again
    [Fact]
    public void LoopRefiresItsEventsButOnlyTriggerOnceOnes()
    {
        AvatarAppearance avatar = StartPreview();
        CombinedAnimationState state = avatar.PlayConbinedAnimation(Clip("idle", 1f, Fx("Fx_Hit", 0.45f), Fx("Fx_Slash", 0.2f, true)));
        // Three frames of 0.375s reach 1.125s, which is before the second pass over 0.45; the
        // fourth frame (1.5s) goes past it.
        for (int i = 0; i < 3; ++i)
            EngineHost.RunFrame(0.375f);
        Assert.Equal(1, Count(avatar, "Fx_Hit(Clone)"));
        EngineHost.RunFrame(0.375f);
        Assert.Equal(2, Count(avatar, "Fx_Hit(Clone)"));
        Assert.Equal(1, Count(avatar, "Fx_Slash(Clone)"));
        // A looping clip never reports itself finished.
        Assert.False(state.IsFinished() || state.IsAnimationAndEventsFinished());
    }

    // the clip is finished at its length, with its events only once the last has fired
    [Fact]
    public void AnimationAndEventsFinishAfterTheLastEvent()
    {
        AvatarAppearance avatar = StartPreview();
        CombinedAnimationState state = avatar.PlayConbinedAnimation(Clip("attack", 1f, Fx("Fx_Hit", 1.5f)));
        EngineHost.RunFrame(1f);
        Assert.True(state.IsFinished());
        // The clip ends at 1s, but the event at 1.5s is still pending.
        Assert.False(state.IsAnimationAndEventsFinished());
        EngineHost.RunFrame(0.5f);
        Assert.True(state.IsAnimationAndEventsFinished());
    }

    // pause holds clip, timeline, animation and avatar effects; resume goes on; stop ends the clip and its effects;
    // with nothing playing, pause and resume still hold the avatar effects and let them go on
    [Fact]
    public void PauseResumeAndStopAnimation()
    {
        AvatarAppearanceData data = PreviewScene.CreateAvatarData();
        // The aura lives 1s of unpaused time; the paused seconds don't count.
        data.AvatarFxList[0].maxDuration = 1f;
        AvatarAppearance avatar = StartPreview(data);
        CombinedAnimationState state = avatar.PlayConbinedAnimation("Attack");
        AnimationState raw = avatar._avatarAnimation["attack"];
        Animation camera = mCamera.GetComponent<Animation>();
        Transform aura = Node(avatar, "Fx_Aura(Clone)");
        EngineHost.RunFrame(0.25f);
        Transform slash = Node(avatar, "Fx_Slash(Clone)");
        avatar.PauseAvatar();
        EngineHost.RunFrame(1f);
        // The clip's time is held at 0.25 through a 1s paused frame.
        Assert.Equal(0.25f, raw.time);
        Assert.True(slash != null && aura != null);
        Assert.False(camera.isPlaying);
        avatar.ResumeAvatar();
        EngineHost.RunFrame(0.25f);
        Assert.Equal(0.5f, raw.time);
        Assert.True(camera.isPlaying);
        Assert.True(slash == null && aura != null);
        avatar.StopCurrentAnimation();
        Assert.False(camera.isPlaying || avatar._avatarAnimation.isPlaying);
        Assert.True(state.IsFinished());
        // Stopping the clip ends its own effects but leaves the avatar's aura.
        Assert.True(aura != null);
        avatar.PauseAvatar();
        EngineHost.RunFrame(1f);
        Assert.True(aura != null);
        avatar.ResumeAvatar();
        // Unpaused time is now 0.25 + 0.25 + 0.75 = 1.25s, past the aura's 1s.
        EngineHost.RunFrame(0.75f);
        Assert.True(aura == null);
    }

    // on its bone with local offsets, else on the fallback parent; in the world at the bone's offset point;
    // on a swapped bone under an IntermediateNode that, made mirrored, follows the twin bone
    [Fact]
    public void EntityEffectPlacement()
    {
        AvatarAppearance avatar = StartPreview();
        // The avatar is turned 90 degrees about Y; the placements below add to this turn.
        avatar.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        Transform head = Node(avatar, "Bip01 Head"), left = Node(avatar, "Bip01 L Hand"), right = Node(avatar, "Bip01 R Hand");
        var bones = new Dictionary<string, Transform> { { "Bip01 Head", head }, { "Bip01 L Hand", left }, { "Bip01 R Hand", right } };
        EntityEffectInfo info = new EntityEffectInfo { resPath = "Fx_Hit", parentBone = "Bip01 Head", offsetPos = new Vector3(0f, 0f, 1f), eulerAngle = new Vector3(0f, 90f, 0f) };
        EffectFactory.CreateEffect(info, avatar.transform, bones, false);
        Transform fx = head.FindChild("Fx_Hit(Clone)");
        Near(new Vector3(0f, 0f, 1f), fx.localPosition);
        // 180 is the avatar's 90 plus eulerAngle's 90.
        Assert.True(Quaternion.Euler(0f, 180f, 0f) == fx.rotation);
        info.parentBone = "Nope";
        EffectFactory.CreateEffect(info, avatar.transform, bones, false);
        Near(new Vector3(0f, 0f, 1f), avatar.transform.FindChild("Fx_Hit(Clone)").localPosition);
        info.parentBone = "Bip01 Head";
        info.placeInWorld = true;
        EffectFactory.CreateEffect(info, avatar.transform, bones, false);
        fx = AvatarAppearance.SkillSystemWorldRootNode.FindChild("Fx_Hit(Clone)");
        // The offset (0, 0, 1) turned by the avatar's 90 degrees is (1, 0, 0); in the world the
        // rotation is eulerAngle's alone.
        Near(new Vector3(1f, 1.9f, 0f), fx.position);
        Assert.True(Quaternion.Euler(0f, 90f, 0f) == fx.rotation);

        avatar.mirrorEnabled = true;
        EffectFactory.CreateEffect(new EntityEffectInfo { resPath = "Fx_Slash", parentBone = "Bip01 L Hand" }, avatar.transform, bones, true);
        fx = left.FindChild("IntermediateNode").FindChild("Fx_Slash(Clone)");
        // A zero-length frame lets the IntermediateNode follow the twin bone before the check.
        EngineHost.RunFrame(0f);
        Near(right.position, fx.position);
    }

    // Rotate180 turns the effect 180 degrees about Y and ShaderMirror flips its X scale, only when mirrored
    [Theory]
    [InlineData(MirrorType.Rotate180, true, 180f, 1f)]
    [InlineData(MirrorType.ShaderMirror, true, 0f, -1f)]
    [InlineData(MirrorType.Rotate180, false, 0f, 1f)]
    [InlineData(MirrorType.None, true, 0f, 1f)]
    public void MirrorOnlyWhenMirrored(MirrorType type, bool mirrored, float turn, float scaleX)
    {
        AvatarAppearance avatar = StartPreview();
        EntityEffectInfo info = new EntityEffectInfo { resPath = "Fx_Hit", eulerAngle = new Vector3(0f, 30f, 0f), mirrorType = type };
        EffectFactory.CreateEffect(info, avatar.transform, null, mirrored);
        Transform fx = avatar.transform.FindChild("Fx_Hit(Clone)");
        Assert.True(Quaternion.Euler(0f, 30f + turn, 0f) == fx.rotation);
        Assert.Equal(new Vector3(scaleX, 1f, 1f), fx.localScale);
    }

    static EffectControllerBase Grow(Transform tf)
    {
        AvatarCtrlEffectInfo info = new AvatarCtrlEffectInfo { firstTime = 1f, secondTime = 1f, thirdTime = 1f, scaleRatio = 2f };
        return EffectFactory.CreateEffect(info, tf, null, false);
    }

    // grow by scaleRatio, hold, shrink back; a second and a third one take over from the current scale back to the
    // first's original; a finished one is dropped from its batch
    [Fact]
    public void AvatarCtrlGrowsHoldsShrinksAndIsTakenOver()
    {
        Transform tf = StartPreview().transform;
        BatchEffectController batch = new BatchEffectController();
        batch.Add(Grow(tf));
        batch.Update(0.5f);
        // Growth is scaleRatio per firstTime added to the starting scale: 1 + 2 x 0.5 = 2.
        Assert.Equal(2f, tf.localScale.x, 5);
        batch.Add(Grow(tf));
        batch.Update(0.5f);
        Assert.Equal(3f, tf.localScale.x, 5);
        batch.Add(Grow(tf));
        // The third effect grows from 3 to 5, holds for two steps, then shrinks to the first
        // effect's original 1.
        foreach (float scale in new[] { 4f, 5f, 5f, 5f, 3f, 1f, 1f })
        {
            batch.Update(0.5f);
            Assert.Equal(new Vector3(scale, scale, scale), tf.localScale);
        }
        // The finished effects have left the batch, so nothing writes this 5 back.
        tf.localScale = new Vector3(5f, 5f, 5f);
        batch.Update(0.5f);
        batch.Dispose();
        Assert.Equal(5f, tf.localScale.x);
    }

    // a paused batch holds its effects, resumed they go on; disposing stops them all
    [Fact]
    public void BatchPausesResumesAndDisposes()
    {
        Transform tf = StartPreview().transform;
        BatchEffectController batch = new BatchEffectController();
        batch.Add(Grow(tf));
        batch.Add(EffectFactory.CreateEffect(new EntityEffectInfo { resPath = "Fx_Hit", maxDuration = 0.5f }, tf, null, false));
        batch.Add(EffectFactory.CreateEffect(new ShakeEffectInfo { animationRes = new AnimationClip { name = "quake", length = 0.5f } }, tf, null, false));
        Transform fx = tf.FindChild("Fx_Hit(Clone)");
        Animation camera = mCamera.GetComponent<Animation>();
        batch.Pause();
        EngineHost.RunFrame(1f);
        // While paused, batch time is ignored too, so the scale stays at one.
        batch.Update(1f);
        Assert.True(fx != null && camera.isPlaying);
        Assert.Equal(Vector3.one, tf.localScale);
        batch.Resume();
        EngineHost.RunFrame(0.5f);
        batch.Update(0.25f);
        Assert.False(camera.isPlaying);
        // 1 + 2 x 0.25 = 1.5; the paused Update added nothing.
        Assert.Equal(1.5f, tf.localScale.x, 5);
        batch.Dispose();
        Assert.True(fx == null);
        Assert.Equal(Vector3.one, tf.localScale);
    }

    static VisualBuffInfo Buff()
    {
        VisualBuffInfo buff = new VisualBuffInfo();
        buff.LastingFxList.Add(new EntityEffectInfo { resPath = "Fx_Hit", maxDuration = 100f });
        buff.TriggerFxList.Add(new EntityEffectInfo { resPath = "Fx_Slash", maxDuration = 100f });
        return buff;
    }

    // unknown animation: warnings, null, the current one plays on; null effect info: an error and null;
    // an unknown buff id to trigger or remove: an error and nothing else
    [Fact]
    public void ErrorPathsLogAndChangeNothing()
    {
        AvatarAppearance avatar = StartPreview();
        avatar.PlayConbinedAnimation("Attack");
        Assert.Equal("Warning: can't find combined Animation Nope in Hero\nWarning: combined animation is null, can't be played\n",
            CaptureLog(() => Assert.Null(avatar.PlayConbinedAnimation("Nope"))));
        // The null return leaves the attack playing.
        Assert.True(avatar._avatarAnimation.isPlaying);
        Assert.Equal("Error: effect info is null, can't be created\n",
            CaptureLog(() => Assert.Null(EffectFactory.CreateEffect(null, avatar.transform, null, false))));
        avatar.AddBuff(Buff(), 1);
        Assert.Equal("Error: can't find buff to trigger, instId is 2\n", CaptureLog(() => avatar.TriggerBuff(2)));
        Assert.Equal("Error: buff can't be found when removed, instId is 2\n", CaptureLog(() => avatar.RemoveBuff(2)));
        // Only the lasting Fx_Hit from AddBuff exists; Fx_Slash appears only on a successful
        // trigger.
        Assert.Equal(0, Count(avatar, "Fx_Slash(Clone)"));
        Assert.Equal(1, Count(avatar, "Fx_Hit(Clone)"));
    }

    // a second Add of a buff id: an error and nothing else
    [Fact]
    public void SecondAddOfABuffIdChangesNothing()
    {
        AvatarAppearance avatar = StartPreview();
        avatar.AddBuff(Buff(), 1);
        Assert.Equal("Error: buff inst 1 already added\n", CaptureLog(() => avatar.AddBuff(Buff(), 1)));
        Assert.Equal(1, Count(avatar, "Fx_Hit(Clone)"));
    }
}
