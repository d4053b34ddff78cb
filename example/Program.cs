/*
 * Plays the preview as a host would: builds the scene, runs one frame, plays the "Slash" skill,
 * then runs 45 frames of 1/30 s and reports after each. Report compares the "(Clone)" transforms
 * found under the avatar and the world root with those seen before, printing new ones and ones
 * that became null, and prints camera shake changes from the camera Animation's isPlaying. The
 * finish line prints once, on the first frame the animation state reports its animation and events
 * done.
 */
using System;
using System.Collections.Generic;
using ArtSharedDll;
using UnityEngine;

// Plays the Unity host for the preview: runs the scene's frames, plays a skill on the avatar,
// and prints the effects made and removed and the end of the animation.
public static class Program
{
    const float FrameTime = 1f / 30f;

    public static void Main()
    {
        Camera camera = PreviewScene.CreateMainCamera();
        AvatarAppearance avatar = PreviewScene.CreateAvatar("Hero", new GameObject("Stage").transform);
        PreviewScene.CreateUpdater(avatar, PreviewScene.CreateAvatarData());

        HashSet<Transform> effects = new HashSet<Transform>();
        bool shaking = false;
        // This frame before the skill gives every behaviour its Awake and Start, which EngineHost
        // calls on a behaviour's first frame.
        EngineHost.RunFrame(FrameTime);
        Report(0f, avatar, effects, camera, ref shaking);

        VisualSkillInfo skill = PreviewScene.CreateSkill();
        skill.Deserialize();
        CombinedAnimationState state = avatar.PlaySkill(skill);
        Console.WriteLine("0.00s play skill {0}: animation {1}", skill.skillName, state.ClipName);
        bool finished = false;
        // 45 frames of 1/30 s cover 1.5 s, past the 1 second attack clip and its effects.
        for (int frame = 1; frame <= 45; ++frame)
        {
            EngineHost.RunFrame(FrameTime);
            Report(frame * FrameTime, avatar, effects, camera, ref shaking);
            if (!finished && state.IsAnimationAndEventsFinished())
            {
                finished = true;
                Console.WriteLine("{0:0.00}s animation {1} finished", frame * FrameTime, state.ClipName);
            }
        }
    }

    // effect instances are the "(Clone)" objects under the avatar and the skill system's world root
    static void Report(float time, AvatarAppearance avatar, HashSet<Transform> effects, Camera camera, ref bool shaking)
    {
        HashSet<Transform> now = new HashSet<Transform>();
        Collect(avatar.transform, now);
        Collect(AvatarAppearance.SkillSystemWorldRootNode, now);
        foreach (Transform tf in now)
        {
            if (effects.Add(tf)) Console.WriteLine("{0:0.00}s effect made: {1} under {2}", time, tf.name, tf.parent.name);
        }
        // A destroyed Transform compares equal to null through Unity's == operator, so entries
        // that turned null since the last frame are the removed effects.
        effects.RemoveWhere(tf =>
        {
            if (tf != null) return false;
            Console.WriteLine("{0:0.00}s effect removed", time);
            return true;
        });
        bool shakeNow = camera.GetComponent<Animation>().isPlaying;
        if (shakeNow != shaking) Console.WriteLine("{0:0.00}s camera shake {1}", time, shakeNow ? "started" : "ended");
        shaking = shakeNow;
    }

    static void Collect(Transform tf, HashSet<Transform> found)
    {
        // The search keeps going below a clone, so clones inside clones are reported too.
        if (tf.name.EndsWith("(Clone)")) found.Add(tf);
        for (int i = 0; i < tf.childCount; ++i)
            Collect(tf.GetChild(i), found);
    }
}
