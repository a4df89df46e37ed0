// Stand-in for the Unity engine (a host program that is not rebuilt): just enough of it for the
// scripts in src/ to run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// The player loop. RunFrame runs one frame over every GameObject of the scene: Awake, then Start, on the
    /// first frame that a MonoBehaviour is active in the hierarchy, and Update on every frame.
    /// </summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        static HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();

        public static void RunFrame()
        {
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            // Unity runs Awake when an active object is loaded or created, and Start just before
            // its first Update; here both wait for the next RunFrame.
            foreach (var b in live.Where(awoken.Add).ToList()) call(b, "Awake");
            foreach (var b in live.Where(started.Add).ToList()) call(b, "Start");
            foreach (var b in live.Where(b => b.gameObject.activeInHierarchy)) call(b, "Update");
        }

        /// <summary>Calls the script's own method of that name; an exception is logged and the frame goes on.</summary>
        static void call(MonoBehaviour b, string method)
        {
            try { b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }
    }

    public class Object
    {
        /// <summary>
        /// Components keep a name of their own here, whereas in Unity a component's name is its
        /// GameObject's.
        /// </summary>
        public string name { get; set; }

        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// Clones the whole GameObject hierarchy of original, points references inside it at the clones and gives
        /// the clones fresh events.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            clone(original as GameObject ?? ((Component)(Object)original).gameObject, map);
            foreach (var copy in map.Values.OfType<Component>())
                for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(copy);
                        if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped);
                        else if (v is UnityEventBase) f.SetValue(copy, Activator.CreateInstance(v.GetType()));
                    }
            return (T)map[original];
        }

        static GameObject clone(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            foreach (var c in original.components)
            {
                var k = c is Transform ? copy.transform : (Component)c.MemberwiseClone();
                k.gameObject = copy;
                if (k != copy.transform) copy.components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in original.transform) clone(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Only the flag changes: Unity would also run OnEnable or OnDisable, and Awake at once on
        /// a first activation.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>Searches this GameObject, then its children depth first; inactive ones only when asked to.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return null;
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }
    }

    /// <summary>
    /// The generated == compares exactly; Unity's Color == counts near-equal colours as equal.
    /// </summary>
    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Time
    {
        static Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Read live on each call, whereas Unity's Time.time stays fixed through a frame and
        /// follows timeScale.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        /// <summary>
        /// Unity gives a path inside the project or player data; the stub uses the program's base
        /// directory.
        /// </summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        UnityAction calls;
        public void AddListener(UnityAction call) { calls += call; }
        public void Invoke() { calls?.Invoke(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void Invoke(T0 arg0) { calls?.Invoke(arg0); }
    }
}
