// Stand-in for the Unity engine (UnityEngine): a plain object registry, components and a frame loop
// that the host drives with Application.RunFrame. It renders nothing; it keeps what is set and drawn.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new List<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public Object() => Live.Add(this);
        public string name { get; set; }
        public int GetInstanceID() => _id;
        public static implicit operator bool(Object o) => o is not null && !o._destroyed;

        /// <summary>
        /// Destroys at once, detaching the object and sending OnDestroy in the same call, unlike
        /// Unity, which defers destruction until the end of the frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            o._destroyed = true;
            Live.Remove(o);
            o.OnDestroyed();
        }

        private protected virtual void OnDestroyed() { }
        internal static List<T> All<T>() => Live.OfType<T>().ToList();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// In this stub only the flag changes, whereas Unity also sends OnEnable or OnDisable to
        /// the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => _active = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Awake is sent even when the object is inactive, and OnEnable and Start are never sent,
        /// unlike Unity.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        internal void Remove(Component component) => _components.Remove(component);

        private protected override void OnDestroyed()
        {
            foreach (Transform child in transform.Children.ToList()) Destroy(child.gameObject);
            foreach (Component component in _components.ToList()) Destroy(component);
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        private protected override void OnDestroyed() => gameObject.Remove(this);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored and no position is adjusted, unlike Unity, which keeps the
        /// world pose when it is true.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
                if ((found = found.Children.Find(child => child.gameObject.name == part)) == null) return null;
            return found;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => this && enabled && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        private readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) _coroutines.Add(routine);
            return new Coroutine();
        }

        public void StopAllCoroutines() => _coroutines.Clear();

        internal void StepCoroutines()
        {
            foreach (IEnumerator routine in _coroutines.ToList())
            {
                if (routine.Current is WaitForSecondsRealtime wait && wait.keepWaiting) continue;
                if (!routine.MoveNext()) _coroutines.Remove(routine);
            }
        }

        internal void Send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(this, null);
                return;
            }
        }

        private protected override void OnDestroyed()
        {
            base.OnDestroyed();
            _coroutines.Clear();
            Send("OnDestroy");
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        private readonly long _until;
        public WaitForSecondsRealtime(float time) => _until = Stopwatch.GetTimestamp() + (long)(time * Stopwatch.Frequency);
        public bool keepWaiting => Stopwatch.GetTimestamp() < _until;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        internal static readonly ConcurrentQueue<Action> MainThread = new ConcurrentQueue<Action>();
        public static bool isFocused { get; set; } = true;

        /// <summary>Runs one frame: time, queued main-thread work, Update, coroutines, then OnGUI (Repaint).</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            while (MainThread.TryDequeue(out Action action)) action();
            List<MonoBehaviour> behaviours = Object.All<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours) if (behaviour.isActiveAndEnabled) behaviour.Send("Update");
            foreach (MonoBehaviour behaviour in behaviours) if (behaviour.isActiveAndEnabled) behaviour.StepCoroutines();
            GUI.Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            // OnGUI runs once per frame with a Repaint event only, while Unity also calls it for
            // Layout and input events.
            foreach (MonoBehaviour behaviour in behaviours) if (behaviour.isActiveAndEnabled) behaviour.Send("OnGUI");
        }
    }

    public enum KeyCode
    {
        None = 0, Tab = 9, Space = 32, E = 101, F = 102, G = 103, Q = 113, R = 114, T = 116, Z = 122,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Held.Add(key);
            else Held.Remove(key);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, unlike Unity, where they come from the project's
        /// settings.
        /// </summary>
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
            { ["Default"] = 0, ["piece"] = 10, ["terrain"] = 11, ["static_solid"] = 15 };
        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(layer => layer >= 0).Aggregate(0, (mask, layer) => mask | 1 << layer);
    }

    /// <summary>
    /// Empty here, unlike Unity's Debug, which has logging methods such as Log.
    /// </summary>
    public static class Debug { }
}
