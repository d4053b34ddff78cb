// Stand-in for the Unity engine: Animation, AnimationState, AnimationClip and WrapMode; a clip is only
// a length and a wrap mode, a state only keeps time; written for this project, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        ClampForever = 8,
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal readonly AnimationClip mClip;
        internal bool mPlaying;

        internal AnimationState(AnimationClip clip, string name)
        {
            mClip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        internal string name { get; private set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => mClip.length;
        public WrapMode wrapMode { get; set; }

        internal void Stop() => (mPlaying, time) = (false, 0f);

        // A Once (or Default) state stops at its end, its time held at the length; other modes play on.
        internal void Advance(float dt)
        {
            if (!mPlaying)
                return;
            time += dt * speed;
            // Unity rewinds a Once state to time 0 when it stops; this stub holds it at the
            // length.
            if ((wrapMode == WrapMode.Once || wrapMode == WrapMode.Default) && time >= length)
                (mPlaying, time) = (false, length);
        }
    }

    public sealed class Animation : Behaviour
    {
        private readonly List<AnimationState> mStates = new List<AnimationState>();

        public AnimationState this[string name] => mStates.Find(s => s.name == name);
        public bool isPlaying => mStates.Exists(s => s.mPlaying);
        public AnimationClip GetClip(string name) => this[name]?.mClip;

        public void AddClip(AnimationClip clip, string newName)
        {
            mStates.Remove(this[newName]);
            mStates.Add(new AnimationState(clip, newName));
        }

        // Restarts the named state at time 0 and stops the others.
        public void Play(string animation)
        {
            Stop();
            // A name with no state throws here, where Unity's Play returns false.
            this[animation].mPlaying = true;
        }

        // Stopping rewinds, as in Unity.
        public void Stop() => mStates.ForEach(s => s.Stop());
        public void Stop(string name) => this[name]?.Stop();
        internal void Advance(float dt) => mStates.ForEach(s => s.Advance(dt));

        internal override void CopyEngineState(Component source)
        {
            base.CopyEngineState(source);
            foreach (AnimationState s in ((Animation)source).mStates)
                mStates.Add(new AnimationState(s.mClip, s.name) { speed = s.speed, wrapMode = s.wrapMode });
        }
    }
}
