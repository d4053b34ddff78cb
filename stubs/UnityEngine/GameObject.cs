// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour, holding only
// what the project's scripts call; written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mIsAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        // inScene: false for copies under construction and for assets loaded by Resources.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { mGameObject = this };
            mComponents.Add(transform);
            if (inScene)
                EngineHost.AddRoot(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => mActiveSelf;

        internal bool activeInHierarchy => mActiveSelf && (transform.mParent == null || transform.mParent.gameObject.activeInHierarchy);

        // Live in the scene: not destroyed and not part of an asset.
        internal bool InScene => !mDestroyed && (transform.mParent == null ? !mIsAsset : transform.mParent.gameObject.InScene);

        public void SetActive(bool value)
        {
            mActiveSelf = value;
            if (value)
                EngineHost.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)AddComponentInternal(typeof(T));
            if (c is MonoBehaviour mb && activeInHierarchy && InScene)
                EngineHost.CallAwake(mb);
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.mGameObject = this;
            mComponents.Add(c);
            return c;
        }

        public T GetComponent<T>() => mComponents.OfType<T>().FirstOrDefault();
        internal T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        // Itself first, then its children in order, depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy)
                Collect(this, list, includeInactive);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.mActiveSelf)
                return;
            list.AddRange(go.mComponents.OfType<T>());
            foreach (Transform child in go.transform.mChildren)
                Collect(child.gameObject, list, includeInactive);
        }

        // Out of its parent (or the scene), then marked destroyed with its children and components.
        internal override void DestroyNow()
        {
            if (transform.mParent != null)
            {
                transform.mParent.mChildren.Remove(transform);
                transform.mParent = null;
            }
            EngineHost.RemoveRoot(this);
            MarkDestroyed();
        }

        private void MarkDestroyed()
        {
            mDestroyed = true;
            foreach (Component c in mComponents)
                c.mDestroyed = true;
            foreach (Transform child in transform.mChildren)
                child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;
        public GameObject gameObject => mGameObject;
        public Transform transform => mGameObject.transform;

        public override string name { get => mGameObject.name; set => mGameObject.name = value; }
        internal string tag => mGameObject.tag;

        public T GetComponent<T>() => mGameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => mGameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => mGameObject.GetComponentsInChildren<T>(includeInactive);

        // Engine-side state copied by Instantiate (the script's own fields are copied by reflection).
        internal virtual void CopyEngineState(Component source)
        {
        }

        internal override void DestroyNow()
        {
            mGameObject.mComponents.Remove(this);
            mDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool mEnabled = true;

        // Switched off on an active object, a behaviour that has had Awake gets OnDisable.
        public bool enabled
        {
            get => mEnabled;
            set
            {
                bool disabling = mEnabled && !value;
                mEnabled = value;
                if (disabling && this is MonoBehaviour mb && mb.mAwoken && gameObject.activeInHierarchy)
                    EngineHost.Call(mb, 4);
            }
        }

        internal override void CopyEngineState(Component source) => enabled = ((Behaviour)source).enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;

        // Runs the routine at once up to its first yield; frames resume it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            EngineHost.sCoroutines.Add(co);
            co.Step();
            return co;
        }
    }
}
