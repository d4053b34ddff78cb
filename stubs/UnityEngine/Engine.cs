// Stand-in for the Unity engine: Time, Input, Debug, the attributes the scripts carry, and Resources;
// written for this project, not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        RightArrow = 275,
        LeftArrow = 276,
    }

    public static class Input
    {
        /// <summary>
        /// Only keys held through EngineHost.HoldKey count, unlike Unity, which reads the keyboard.
        /// </summary>
        public static bool GetKey(KeyCode key) => EngineHost.sHeldKeys.Contains(key);
    }

    public static class Debug
    {
        /// <summary>
        /// Both print to the console with a prefix, unlike Unity, which writes to its own log.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        private readonly string mItemName;

        public ContextMenu(string itemName) => mItemName = itemName;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

        // Reads the Resources folder beside the program. path + ".prefab": a GameObject asset outside the
        // scene, with the components the file names one a line; path + ".png": a Texture2D; else null.
        public static Object Load(string path)
        {
            Object asset;
            if (sCache.TryGetValue(path, out asset) && asset != null)
                return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            asset = null;
            if (File.Exists(file + ".prefab"))
            {
                var go = new GameObject(Path.GetFileName(path), false) { mIsAsset = true };
                foreach (string line in File.ReadAllLines(file + ".prefab"))
                {
                    if (line.Trim().Length > 0)
                    {
                        Type type = FindComponentType(line.Trim());
                        if (type != null)
                            go.AddComponentInternal(type);
                        else
                            Debug.LogError("Resources.Load(" + path + "): unknown component type " + line.Trim());
                    }
                }
                asset = go;
            }
            else if (File.Exists(file + ".png"))
            {
                asset = new Texture2D { name = Path.GetFileName(path) };
            }
            if (asset != null)
                sCache[path] = asset;
            return asset;
        }

        internal static void ClearCache() => sCache.Clear();

        // A full or short type name, looked for in the engine first, then in every loaded assembly.
        private static Type FindComponentType(string typeName)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies().Prepend(typeof(Object).Assembly))
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && (t.FullName == typeName || t.Name == typeName) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                        return t;
                }
            }
            return null;
        }
    }
}
