using System.Collections.Generic;
using System.Linq;
using ArtSharedDll;
using UnityEngine;
using UnityExtension;
using Xunit;

// Jobs 10-12: the sub-object controllers, built from RuntimeSubObjInfo events as the game does, stepped by 0.25s, DoHit
// called on each Hit. An avatar's top is at (x, 2.2, 0), its body at (x, 1.5, 0.1).
public class SubObjectTests : SceneTest
{
    // the hero plays the example skill (or so in its arise's place); UpdateAvatar hands out the event of Attack's spawn
    // point (dummy_weapon, at (0.5, 1.8, 0)) at 0.4s
    static RuntimeSubObjInfo Spawn(AvatarAppearance hero, MissileSubObjectInfo so)
    {
        // The cast below needs the 0.4s call to return exactly one event, so a given missile
        // replaces the arise instead of joining it.
        VisualSkillInfo skill = PreviewScene.CreateSkill();
        if (so != null)
        {
            skill.subObjList.ariseSubObjList.Clear();
            skill.subObjList.missileSubObjList.Add(so);
        }
        skill.Deserialize();
        hero.PlaySkill(skill);
        // Two steps of 0.2s: the first ends at 0.2s with nothing spawned, the second reaches the
        // 0.4s spawn point.
        hero.UpdateAvatar(0.2f, true);
        return (RuntimeSubObjInfo)Assert.Single(hero.UpdateAvatar(0.2f, true));
    }

    static EntityEffectInfo Fx(string res, float duration)
    {
        return new EntityEffectInfo { resPath = res, maxDuration = duration };
    }

    // a node under the skill system's world root
    static Transform Find(string name)
    {
        return AvatarAppearance.SkillSystemWorldRootNode.FindInChildren(name);
    }

    // n steps of 0.25s; a word a step: C(ontinue), D(ie), or H and the names of the targets hit
    static string Run(SubObjectCtrlBase c, int n)
    {
        List<string> res = new List<string>();
        for (int i = 0; i < n; ++i)
        {
            SubObjectCtrlBase.UpdateResult r;
            List<AvatarAppearance> hit = c.Update(0.25f, out r);
            // DoHit is called only on Hit; the after-hit effects it starts are what the later Die
            // results wait on.
            if (r == SubObjectCtrlBase.UpdateResult.Hit)
                c.DoHit(hit);
            // The enum name's first letter gives C, D or H; hit names are joined with no
            // separator, so "Hab" means a and b were both hit.
            res.Add(r.ToString()[0] + (hit == null ? "" : string.Concat(hit.Select(a => a.name))));
        }
        return string.Join(" ", res);
    }

    // job 10: the example skill's arise at T's top, launched at once; Hit past hitTriggerTime (1s), DoHit's Fx_Hit at
    // T's top, Die once it has lived 0.5s; Dispose takes all away
    [Fact]
    public void AriseFromCreationToDie()
    {
        AvatarAppearance hero = StartPreview();
        // Hit comes on the fifth step (1.25s), the first past 1s; Die comes on the seventh
        // (1.75s), once the Fx_Hit has lived 0.5s.
        AriseSubObjectCtrl c = new AriseSubObjectCtrl(Spawn(hero, null), hero, new[] { AddAvatar(hero, "T", 5f) }, Vector3.zero, Vector3.zero);
        Assert.Equal("(5.00, 2.20, 0.00)", Find("SubObj_Arise_0").position.ToString());
        Assert.Equal("C C C C HT C", Run(c, 6));
        Assert.Equal("(5.00, 2.20, 0.00)", Find("Fx_Hit(Clone)").position.ToString());
        Assert.Equal("D", Run(c, 1));
        c.Dispose();
        Assert.Null(Find("SubObj_Arise_0"));
    }

    // launch after launchAfterCreation (0.5s) x timeScaleBeforeLaunch (2), eventsBeforeLaunch first; paused, no time;
    // Hit after hitTriggerTime, an Fx_Hit at each target's hitFxPosType part; Die once eventsBeforeHit's Fx has died
    [Fact]
    public void AriseLaunchHitAndDieRules()
    {
        AvatarAppearance hero = StartPreview();
        AriseSubObjectInfo so = new AriseSubObjectInfo { subType = AriseSubObjectInfo.AriseSubType.AoE, hitFxPosType = HitFxPosType.Body, hitTriggerTime = 0.5f };
        so.eventsBeforeLaunch.entityEffectList.Add(new EntityEffectInfo { resPath = "Fx_Aura", triggerTime = 0.25f });
        so.eventsBeforeHit.entityEffectList.Add(Fx("Fx_Slash", 1.5f));
        so.eventsAfterHit.entityEffectList.Add(Fx("Fx_Hit", 0.25f));
        so.Deserialize();
        RuntimeSubObjInfo info = new RuntimeSubObjInfo(so, new SubObjSpawnTimePos { launchAfterCreation = 0.5f }, 2f);
        AvatarAppearance[] ts = { AddAvatar(hero, "a", 5f), AddAvatar(hero, "b", 7f) };
        AriseSubObjectCtrl c = new AriseSubObjectCtrl(info, hero, ts, Vector3.zero, Vector3.zero);
        Assert.Equal("C", Run(c, 1));
        Assert.Equal("SubObj_Arise_0", Find("Fx_Aura(Clone)").parent.name);
        // Paused steps still return C but add no time, so the Hit lands on the third step after
        // Resume.
        c.Pause();
        Assert.Equal("C C C", Run(c, 3));
        Assert.Null(Find("Fx_Slash(Clone)"));
        c.Resume();
        Assert.Equal("C C Hab C", Run(c, 4));
        Assert.Equal("SubObj_Arise_0", Find("Fx_Slash(Clone)").parent.name);
        // The hit effects hang under nodes named "hit " plus the target's name, at the Body part
        // (x, 1.5, 0.1).
        Transform fa = Find("hit a").GetChild(0), fb = Find("hit b").GetChild(0);
        Assert.Equal("Fx_Hit(Clone) (5.00, 1.50, 0.10)", fa.name + " " + fa.position);
        Assert.Equal("Fx_Hit(Clone) (7.00, 1.50, 0.10)", fb.name + " " + fb.position);
        Assert.Equal("C D", Run(c, 2));
    }

    // placement: Single and Multiple at the first target's hitTarget part, AoE at mainCharOriginPos (0, 0, 1) moved to
    // the targets' mean x; without targets at dstPos (3, 0, 0)
    [Theory]
    [InlineData(AriseSubObjectInfo.AriseSubType.Multiple, true, "(5.00, 1.50, 0.10)")]
    [InlineData(AriseSubObjectInfo.AriseSubType.AoE, true, "(6.00, 0.00, 1.00)")]
    [InlineData(AriseSubObjectInfo.AriseSubType.Single, false, "(3.00, 0.00, 0.00)")]
    [InlineData(AriseSubObjectInfo.AriseSubType.AoE, false, "(3.00, 0.00, 0.00)")]
    public void ArisePlacement(AriseSubObjectInfo.AriseSubType type, bool targets, string pos)
    {
        AvatarAppearance hero = StartPreview();
        // No targets is passed as null, which sends every sub type to dstPos.
        AvatarAppearance[] ts = targets ? new[] { AddAvatar(hero, "a", 5f), AddAvatar(hero, "b", 7f) } : null;
        AriseSubObjectInfo so = new AriseSubObjectInfo { subType = type, hitTarget = FxTarget.Body };
        RuntimeSubObjInfo info = new RuntimeSubObjInfo(so, new SubObjSpawnTimePos(), 1f);
        // For AoE, x is the mean of 5 and 7, which is 6, and y and z come from mainCharOriginPos,
        // giving (6, 0, 1).
        new AriseSubObjectCtrl(info, hero, ts, new Vector3(3f, 0f, 0f), new Vector3(0f, 0f, 1f));
        Assert.Equal(pos, Find("SubObj_Arise_0").position.ToString());
    }

    // job 11: a track missile from the hero's weapon (x 0.5) flies 5 along +x at 5/s, hits T (x 2) after (1.5 -
    // missileLength) / 5s, DoHit's Fx_Hit at T's top; Die after the flight once that has lived 0.5s
    [Fact]
    public void TrackFliesHitsAndDies()
    {
        AvatarAppearance hero = StartPreview();
        MissileSubObjectInfo so = new MissileSubObjectInfo();
        so.eventsAfterHit.entityEffectList.Add(Fx("Fx_Hit", 0.5f));
        TrackSubObjectCtrl c = new TrackSubObjectCtrl(Spawn(hero, so), hero, new List<AvatarAppearance> { AddAvatar(hero, "T", 2f) });
        Assert.Equal("C HT C", Run(c, 3));
        Assert.Equal("(2.00, 2.20, 0.00)", Find("Fx_Hit(Clone)").position.ToString());
        Assert.Equal("C C D", Run(c, 3));
        // The flight ends 5 along x from the weapon's 0.5, at 5.5, keeping the weapon's height of
        // 1.8.
        Assert.Equal("(5.50, 1.80, 0.00)", Find("SubObj_Missile_0").position.ToString());
    }

    // launch after 0.5s x 2, the main fx on from creation; hit at |x| / 5 - 0.04s: a (x 2), b (x 3.9); c (x 8) at the
    // flight's end (1s), when the main fx goes; a mirrored caster flies -x; paused, nothing moves
    [Theory]
    [InlineData(false, 1f)]
    [InlineData(true, -1f)]
    public void TrackHitTimesAndDirection(bool mirrored, float dir)
    {
        AvatarAppearance hero = StartPreview();
        MissileSubObjectInfo so = new MissileSubObjectInfo();
        so.mainFx.entityEffectList.Add(Fx("Fx_Slash", 10f));
        so.eventsAfterHit.entityEffectList.Add(Fx("Fx_Hit", 0.5f));
        so.Deserialize();
        List<AvatarAppearance> ts = new List<AvatarAppearance> { AddAvatar(hero, "a", dir * 2f), AddAvatar(hero, "b", dir * 3.9f), AddAvatar(hero, "c", dir * 8f) };
        // The mirror flag is set before the controller is built.
        hero.mirrorEnabled = mirrored;
        RuntimeSubObjInfo info = new RuntimeSubObjInfo(so, new SubObjSpawnTimePos { offsetPos = Vector3.up, launchAfterCreation = 0.5f }, 2f);
        TrackSubObjectCtrl c = new TrackSubObjectCtrl(info, hero, ts);
        Assert.Equal("C C", Run(c, 2));
        c.Pause();
        Assert.Equal("C C", Run(c, 2));
        c.Resume();
        // 1.25 at 5/s is 0.25s of flight after 0.5s of stepping; the two paused steps added
        // nothing.
        Assert.Equal(dir * 1.25f, Find("Fx_Slash(Clone)").position.x);
        Assert.Equal("Ha Hb C Hc", Run(c, 4));
        // The full flight length of 5 from x 0, along the flight direction.
        Assert.Equal(dir * 5f, Find("SubObj_Missile_0").position.x);
        Assert.Null(Find("Fx_Slash(Clone)"));
        Assert.Equal("C D", Run(c, 2));
    }

    // job 12: a chain missile from the hero's weapon (0.5, 1.8) to T's top (3, 2.2), 2.5 on the ground at 5/s: half way
    // after a step, there after two and hits T; DoHit's Fx_Hit at T's top; Die the step after it has lived 0.5s
    [Fact]
    public void ChainFliesHitsAndDies()
    {
        AvatarAppearance hero = StartPreview();
        MissileSubObjectInfo so = new MissileSubObjectInfo { subType = MissileSubObjectInfo.MissileSubType.Chain };
        so.eventsAfterHit.entityEffectList.Add(Fx("Fx_Hit", 0.5f));
        ChainSubObjectCtrl c = new ChainSubObjectCtrl(Spawn(hero, so), hero, new[] { AddAvatar(hero, "T", 3f) }, Vector3.zero);
        Assert.Equal("C", Run(c, 1));
        // Half of the 2.5 ground distance at 5/s is 1.25 from x 0.5, giving 1.75; y is half way
        // from 1.8 to 2.2, giving 2.0.
        Assert.Equal("(1.75, 2.00, 0.00)", Find("SubObj_Missile_0").position.ToString());
        Assert.Equal("HT C", Run(c, 2));
        Assert.Equal("(3.00, 2.20, 0.00)", Find("Fx_Hit(Clone)").position.ToString());
        Assert.Equal("C C D", Run(c, 3));
    }

    // a chain missile from (0, 2.2) at 4/s and 45 degrees over a (x 2) and b (x 4), 0.3s delays, main fx Fx_Slash
    ChainSubObjectCtrl Chain()
    {
        AvatarAppearance hero = StartPreview();
        MissileSubObjectInfo so = new MissileSubObjectInfo { speed = 4f, angle = 45f, delayBeforeHit = 0.3f, delayAfterAllHit = 0.3f };
        so.mainFx.entityEffectList.Add(Fx("Fx_Slash", 10f));
        so.eventsAfterHit.entityEffectList.Add(Fx("Fx_Hit", 0.5f));
        so.Deserialize();
        RuntimeSubObjInfo info = new RuntimeSubObjInfo(so, new SubObjSpawnTimePos { offsetPos = new Vector3(0f, 2.2f, 0f) }, 1f);
        // The targets split the path into legs 0..2 and 2..4; each is 2 long and takes 0.5s at
        // 4/s.
        return new ChainSubObjectCtrl(info, hero, new[] { AddAvatar(hero, "a", 2f), AddAvatar(hero, "b", 4f) }, Vector3.zero);
    }

    // a 2 long leg's parabola is tan(45) * 2 / 2 high half way; a target is hit delayBeforeHit after the landing on it;
    // the main fx goes delayAfterAllHit after the last landing; no time while paused
    [Fact]
    public void ChainParabolaAndDelays()
    {
        ChainSubObjectCtrl c = Chain();
        Assert.Equal("C", Run(c, 1));
        // At 0.25s the missile is 1 along the first leg, and the arc's top is tan(45) x 2 / 2 = 1
        // over 2.2, giving 3.2.
        Assert.Equal("(1.00, 3.20, 0.00)", Find("SubObj_Missile_0").position.ToString());
        c.Pause();
        Assert.Equal("C C", Run(c, 2));
        c.Resume();
        Assert.Equal("C Ha", Run(c, 2));
        // The missile flies on through a's delayBeforeHit: at 0.75s it is at 3, the top of the
        // second leg's arc.
        Assert.Equal("(3.00, 3.20, 0.00)", Find("SubObj_Missile_0").position.ToString());
        Assert.Equal("C Hb", Run(c, 2));
        Assert.Equal("SubObj_Missile_0", Find("Fx_Slash(Clone)").parent.name);
        Run(c, 1);
        Assert.Null(Find("Fx_Slash(Clone)"));
    }

    // Die only once every target's after-hit timeline is done, not when a's is while b's Fx_Hit has only just started
    [Fact]
    public void ChainDiesAfterAllHitTimelines()
    {
        // Each Chain() call starts a new preview, so the step count starts from zero.
        Assert.Equal("C C Ha C Hb C C C D", Run(Chain(), 9));
    }
}
