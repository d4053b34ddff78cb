// Stand-in for the Unity engine: coroutines, and EngineHost, the stand-in's own host side (not a Unity
// API) that runs frames over the scene; written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds) => mSeconds = seconds;
    }

    // Resumed by frames: after `yield return null` the next frame, after a WaitForSeconds once that much
    // frame time has passed.
    public sealed class Coroutine
    {
        private readonly MonoBehaviour mOwner;
        private readonly IEnumerator mRoutine;
        private int mYieldFrame;
        private double mResumeTime;
        internal bool mDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) => (mOwner, mRoutine) = (owner, routine);

        // Ends with its owner destroyed or inactive.
        internal void Resume()
        {
            if (mOwner == null || !mOwner.gameObject.activeInHierarchy)
                mDone = true;
            else if (!mDone && EngineHost.sFrame > mYieldFrame && EngineHost.sTime >= mResumeTime - 1e-6)
                Step();
        }

        internal void Step()
        {
            mDone = true;
            if (mRoutine.MoveNext())
            {
                mDone = false;
                object y = mRoutine.Current;
                mYieldFrame = EngineHost.sFrame;
                mResumeTime = y is WaitForSeconds w ? EngineHost.sTime + w.mSeconds : 0.0;
            }
        }
    }

    public static class EngineHost
    {
        private static readonly string[] sMessageNames = { "Awake", "Start", "Update", "LateUpdate", "OnDisable" };
        private static readonly Dictionary<Type, MethodInfo[]> sMessages = new Dictionary<Type, MethodInfo[]>();
        private static readonly List<GameObject> sRoots = new List<GameObject>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> sHeldKeys = new HashSet<KeyCode>();
        internal static int sFrame;
        internal static double sTime;

        // One frame of dt seconds over the enabled behaviours of the active scene objects (roots in order,
        // parents before children): Start (once), Update, coroutines, animation time, LateUpdate.
        public static void RunFrame(float dt)
        {
            sFrame++;
            sTime += dt;
            Time.deltaTime = dt;
            List<Component> snapshot = ActiveComponents();
            foreach (MonoBehaviour mb in Running<MonoBehaviour>(snapshot))
            {
                if (!mb.mStarted)
                {
                    CallAwake(mb);
                    mb.mStarted = true;
                    Call(mb, 1);
                }
            }
            CallStarted(snapshot, 2);
            foreach (Coroutine co in sCoroutines.ToArray())
                co.Resume();
            sCoroutines.RemoveAll(co => co.mDone);
            foreach (Animation anim in Running<Animation>(snapshot))
                anim.Advance(dt);
            CallStarted(snapshot, 3);
        }

        // Destroys every scene object; clears time, held keys, coroutines and the loaded assets.
        public static void ResetScene()
        {
            foreach (GameObject go in sRoots.ToArray())
                Object.Destroy(go);
            sRoots.Clear();
            sCoroutines.Clear();
            sHeldKeys.Clear();
            sFrame = 0;
            sTime = 0.0;
            Time.deltaTime = 0f;
            Resources.ClearCache();
        }

        // The keys Input.GetKey reports held.
        public static void HoldKey(KeyCode key, bool down)
        {
            if (down)
                sHeldKeys.Add(key);
            else
                sHeldKeys.Remove(key);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!sRoots.Contains(go))
                sRoots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => sRoots.Remove(go);

        // The components of the active scene objects: roots in order, depth first.
        internal static List<Component> ActiveComponents()
        {
            var list = new List<Component>();
            foreach (GameObject root in sRoots.ToArray())
                list.AddRange(root.GetComponentsInChildren<Component>());
            return list;
        }

        private static void CallStarted(List<Component> snapshot, int message)
        {
            foreach (MonoBehaviour mb in Running<MonoBehaviour>(snapshot))
                if (mb.mStarted)
                    Call(mb, message);
        }

        // Checked when reached, so that what an earlier call destroys or disables is skipped.
        private static IEnumerable<T> Running<T>(List<Component> snapshot) where T : Behaviour
        {
            foreach (Component c in snapshot)
            {
                if (c is T b && !b.mDestroyed && b.enabled && b.gameObject.activeInHierarchy)
                    yield return b;
            }
        }

        // Awake for the behaviours of the active part of go's hierarchy that haven't had it.
        internal static void AwakeTree(GameObject go)
        {
            if (go.InScene && go.activeInHierarchy)
            {
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
                    CallAwake(mb);
            }
        }

        internal static void CallAwake(MonoBehaviour mb)
        {
            if (!mb.mAwoken && !mb.mDestroyed)
            {
                mb.mAwoken = true;
                Call(mb, 0);
            }
        }

        // Messages may be private or declared in a base class; their exceptions reach the caller.
        internal static object Call(MonoBehaviour mb, int message)
        {
            MethodInfo[] methods;
            if (!sMessages.TryGetValue(mb.GetType(), out methods))
            {
                methods = new MethodInfo[sMessageNames.Length];
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (int i = 0; i < methods.Length; ++i)
                {
                    for (Type t = mb.GetType(); t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(sMessageNames[i], flags, null, Type.EmptyTypes, null);
                }
                sMessages[mb.GetType()] = methods;
            }
            return methods[message] == null ? null : methods[message].Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
