// Stand-in for the Unity engine's object model and frame loop (UnityEngine): objects, components,
// prefabs, messages found by reflection, coroutines and the frame. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool dying;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent) =>
            Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Engine.Clone(original, null, true, position, rotation);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            if (t <= 0f) obj.dying = true;
            Engine.destroyQueue.Add((obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.keep = true;
        }

        /// <summary>
        /// Unity's FindObjectsByType takes a sort mode argument; this stub takes none and returns
        /// matches from active objects in the order they were created.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object =>
            Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        internal readonly bool prefab;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            this.prefab = prefab;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!prefab) Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            activeSelf = value;
            if (parentActive && !prefab && !destroyed && !Engine.loading) Engine.Activate(this, value);
        }

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Engine.Create(typeof(T), this);
            // In Unity, AddComponent on an active object runs Awake and OnEnable at once; this
            // stub skips them on templates, and while a scene is being built, where they come
            // later.
            if (!prefab && !Engine.loading && activeInHierarchy) Engine.Enable(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Engine.Tree(this).Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string value) => gameObject.CompareTag(value);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && !destroyed && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine, frame = Engine.frame };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance calls the new object's Awake and OnEnable; this stub only
        /// constructs it, so neither runs.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(worldPosition, worldRotation);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
                // Only WaitForSeconds delays; anything else, including a nested coroutine that
                // Unity would wait out, resumes on the next frame.
                resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The host's side of the stand-in: prefabs, the frame, scene registration and a fresh start.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene;
        internal static bool loading;
        internal static int frame;
        private static readonly FrameContext context = new FrameContext();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>A template object outside the scene; it gets no messages until instantiated.</summary>
        public static GameObject Prefab(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name, true);
            go.transform.SetParent(parent, false);
            return go;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void Tick(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Unity also sends FixedUpdate at a fixed step, zero or more times a frame; this frame
            // sends only Start, Update and LateUpdate, and steps physics once by the whole
            // deltaTime.
            Physics.Step(deltaTime);
            List<MonoBehaviour> live = Live();
            foreach (MonoBehaviour b in live)
            {
                if (b.started || b.dying || b.gameObject.dying || !IsLive(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && IsLive(b)) Send(b, "Update");
            }
            context.Drain();
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.frame == frame || Time.time < c.resumeAt) continue;
                if (!c.owner.destroyed && c.owner.gameObject.activeInHierarchy) c.Step();
                else c.done = true;
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour b in Live())
            {
                if (b.started) Send(b, "LateUpdate");
            }
            context.Drain();
            foreach ((Object obj, float at) entry in destroyQueue.ToArray())
            {
                if (entry.at > Time.time) continue;
                destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
            if (pendingScene != null) LoadNow();
            InputSystem.InputControl.EndFrame();
        }

        /// <summary>Destroys every object and sets the clock back to zero.</summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            destroyQueue.Clear();
            coroutines.Clear();
            pendingScene = null;
            Time.time = 0f;
            frame = 0;
            context.Drain();
            InputSystem.InputControl.EndFrame(true);
        }

        private static List<MonoBehaviour> Live() => Object.FindObjectsByType<MonoBehaviour>().Where(IsLive).ToList();

        private static bool IsLive(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToArray().SelectMany(t => Tree(t.gameObject)));

        internal static Component Create(Type type, GameObject go)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = go;
            go.components.Add(component);
            return component;
        }

        internal static void Enable(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed) Send(c, "OnEnable");
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (on) Enable(c);
                else if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
            }
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(Component); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = (Component)obj;
                if (c.awoken && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (go.activeInHierarchy) Activate(go, false);
            List<GameObject> tree = Tree(go).ToList();
            foreach (Component c in tree.SelectMany(g => g.components).ToArray())
            {
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
            }
            go.transform.parent = null;
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        internal static void LoadNow()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keep).ToArray()) DestroyNow(go);
            loading = true;
            try
            {
                // A name that was never registered throws KeyNotFoundException out of Tick; Unity
                // instead logs an error from LoadScene and loads nothing.
                scenes[name]();
            }
            finally
            {
                loading = false;
            }
            // Here the whole builder runs first, and then each component gets Awake and OnEnable
            // in creation order, so every field the builder set is already in place.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy || go.destroyed) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.awoken) Enable(c);
                }
            }
        }

        internal static GameObject Clone(GameObject original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, map);
            root.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            root.transform.SetParent(parent, false);
            if (place) root.transform.SetPositionAndRotation(position, rotation);
            if (root.activeInHierarchy) Activate(root, true);
            return root;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer, tag = original.tag };
            if (!original.activeSelf) copy.SetActive(false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components)
            {
                if (!(c is Transform)) map[c] = Create(c.GetType(), copy);
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Unity also copies serialized plain classes and lists; this stub copies only
                    // value types, strings, objects and object arrays, and leaves other fields as
                    // the new component's initializers set them.
                    object value = f.GetValue(from);
                    if (value is Object o) f.SetValue(to, map.TryGetValue(o, out Object mapped) ? mapped : o);
                    else if (value is Object[] array)
                    {
                        Array copy = Array.CreateInstance(f.FieldType.GetElementType(), array.Length);
                        for (int i = 0; i < array.Length; i++) copy.SetValue(array[i] != null && map.TryGetValue(array[i], out Object m) ? m : array[i], i);
                        f.SetValue(to, copy);
                    }
                    else if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(to, value);
                }
            }
        }

        private class FrameContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }

            public void Drain()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        item = queue.Dequeue();
                    }
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
