// Stand-in for the Unity engine: the Object base (null-like once destroyed, Destroy and DestroyImmediate,
// Instantiate) and ScriptableObject; written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;

        public virtual string name { get; set; } = "";

        // Takes the object out at once; it then compares equal to null.
        public static void Destroy(Object obj)
        {
            if (obj != null)
                obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        internal virtual void DestroyNow() => mDestroyed = true;

        // A GameObject (or a component's GameObject) is copied with its children and components and put
        // into the scene as a root; another Object is copied field by field.
        public static Object Instantiate(Object original)
        {
            if (original == null)
                throw new ArgumentException("Instantiate was given no object to copy");
            GameObject source = original as GameObject;
            if (source == null && original is Component component)
                source = component.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var pair in pairs)
            {
                pair.Value.CopyEngineState(pair.Key);
                CopyFields(pair.Key, pair.Value, map);
            }
            Transform from = source.transform, to = root.transform;
            if (from.parent != null)
            {
                to.position = from.position;
                to.rotation = from.rotation;
                to.localScale = from.lossyScale;
            }
            EngineHost.AddRoot(root);
            EngineHost.AwakeTree(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name, false) { layer = source.layer, tag = source.tag, mActiveSelf = source.mActiveSelf };
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = copy;
            map[from] = to;
            foreach (Component c in source.mComponents)
            {
                if (c != from)
                {
                    Component cc = copy.AddComponentInternal(c.GetType());
                    map[c] = cc;
                    pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                }
            }
            foreach (Transform child in from.mChildren)
            {
                Transform childCopy = CloneTree(child.gameObject, map, pairs).transform;
                childCopy.mParent = to;
                to.mChildren.Add(childCopy);
            }
            return copy;
        }

        // Copies the fields declared outside the engine, private and inherited ones included.
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Unity's Instantiate copies only the fields it serializes, so private fields without
            // SerializeField, and dictionaries, come out at their defaults there; this loop copies
            // every field of the script's own types.
            for (Type t = source.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        // Engine objects inside the copied hierarchy are remapped to their copies; arrays, lists,
        // dictionaries and [Serializable] classes are copied deeply; anything else is shared.
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            object done;
            if (map.TryGetValue(value, out done))
                return done;
            Type t = value.GetType();
            if (value is Object || t.IsValueType || value is string || value is Delegate)
                return value;
            if (value is Array array)
            {
                Array a = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = a;
                for (int i = 0; i < array.Length; ++i)
                    a.SetValue(CopyValue(array.GetValue(i), map), i);
                return a;
            }
            if (t.IsGenericType && (value is IList || value is IDictionary) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object c = Activator.CreateInstance(t);
                map[value] = c;
                if (value is IList list)
                    foreach (object item in list)
                        ((IList)c).Add(CopyValue(item, map));
                else
                    foreach (DictionaryEntry e in (IDictionary)value)
                        ((IDictionary)c)[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return c;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object o = RuntimeHelpers.GetUninitializedObject(t);
                map[value] = o;
                CopyFields(value, o, map);
                return o;
            }
            return value;
        }

        // Like Unity: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null), bNull = ReferenceEquals(b, null);
            if (aNull || bNull)
                return aNull ? bNull || b.mDestroyed : a.mDestroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && mDestroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }

    /// <summary>
    /// Unlike Unity's ScriptableObject, this one has no CreateInstance, so instances come only from
    /// its constructor.
    /// </summary>
    public class ScriptableObject : Object
    {
    }
}
