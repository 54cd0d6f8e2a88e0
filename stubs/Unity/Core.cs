// Stand-in for the game engine (Unity): objects, components, the transform hierarchy, lifecycle
// messages, coroutines and Instantiate's copying. Nothing renders; EngineHost runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        /// <summary>
        /// Two distinct objects that are both destroyed compare equal here, because any two dead
        /// operands give true. Unity compares them by instance ID, so they stay unequal, although
        /// each of them still equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            return aLive || bLive ? ReferenceEquals(a, b) : true;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Copy(original, null, position, rotation);

        static T Copy<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                foreach (FieldInfo field in World.SerializedFields(pair.Key.GetType()))
                {
                    field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), map));
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            else
            {
                World.AddRoot(copy);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            World.Refresh(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { layer = source.layer, activeSelf = source.activeSelf };
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                var c = (Component)Activator.CreateInstance(component.GetType());
                c.gameObject = go;
                if (c is Behaviour b)
                {
                    b.isEnabled = ((Behaviour)component).isEnabled;
                }
                go.components.Add(c);
                map[component] = c;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.Attach(go.transform);
            }
            return go;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    result.Add(CopyValue(item, map));
                }
                return result;
            }
            return value;
        }

        /// <summary>
        /// Destruction happens at once, with OnDisable and OnDestroy called inside this call, so
        /// the object tests as dead right away. Unity defers destruction to the end of the current
        /// frame, and the object still tests as alive until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                World.DestroyTree(go);
            }
            else if (obj is Component c)
            {
                World.DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.transform.Root().gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => World.Active<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "New Game Object") : this(name, true)
        {
        }

        internal GameObject(string name, bool addToScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (addToScene)
            {
                World.AddRoot(this);
            }
        }

        public bool activeInHierarchy => activeSelf && !destroyed &&
            (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !isAsset && World.roots.Contains(this));

        public void SetActive(bool value)
        {
            activeSelf = value;
            World.Refresh(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            World.Refresh(this);
            return c;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null)
                {
                    break;
                }
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            }
            return found;
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject start in World.ActiveObjects().Where(o => o.name == path[0] && (path.Length == 1 || o.transform.parent == null)))
            {
                Transform t = start.transform;
                for (int i = 1; i < path.Length && t != null; i++)
                {
                    t = t.children.FirstOrDefault(c => c.name == path[i] && c.gameObject.activeSelf);
                }
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        public GameObject gameObject
        {
            get => owner;
            internal set => owner = value;
        }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                World.Refresh(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        /// <summary>
        /// The coroutine starts even when the owner's GameObject is inactive. Unity refuses that
        /// case, logs an error and starts nothing.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = World.Method(GetType(), methodName);
            return World.StartCoroutine(this, (IEnumerator)method.Invoke(this, new[] { value }), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in World.coroutines.Where(c => c.owner == this && c.name == methodName))
            {
                c.done = true;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public int childCount => children.Count;

        /// <summary>
        /// TransformPoint and InverseTransformPoint apply only position and rotation, since this
        /// stub's Transform has no scale. Unity's versions also apply lossyScale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parentTransform == null)
            {
                World.roots.Remove(gameObject);
            }
            Attach(newParent);
            if (newParent == null)
            {
                World.AddRoot(gameObject);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            World.Refresh(gameObject);
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        public int GetSiblingIndex() => parentTransform == null ? World.roots.IndexOf(gameObject) : parentTransform.children.IndexOf(this);

        internal Transform Root() => parentTransform == null ? this : parentTransform.Root();

        internal bool IsChildOf(Transform other) => this == other || (parentTransform != null && parentTransform.IsChildOf(other));

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string name;
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Ready has no case for WaitForEndOfFrame, so the default case lets it resume on the next
    /// frame, as yield null does. Unity resumes it at the end of the same frame instead.
    /// </summary>
    public class WaitForEndOfFrame
    {
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            progress = 1;
            isDone = true;
            completed?.Invoke(this);
        }
    }

    // The one world of objects: roots of the loaded scenes, lifecycle calls and coroutines.
    internal static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int building;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        internal static void AddRoot(GameObject go)
        {
            if (!go.isAsset && !roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.activeSelf).Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--)
                {
                    if (go.transform.children[i].gameObject.activeSelf)
                    {
                        stack.Push(go.transform.children[i].gameObject);
                    }
                }
            }
        }

        internal static List<T> Active<T>() => ActiveObjects().ToList().SelectMany(o => o.GetComponents<T>()).ToList();

        internal static IEnumerable<GameObject> Tree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

        // Awake on first activation, then OnEnable/OnDisable as the active and enabled state changes.
        internal static void Refresh(GameObject root)
        {
            if (building > 0)
            {
                return;
            }
            foreach (GameObject go in Tree(root).ToList())
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>().ToList())
                {
                    bool active = go.activeInHierarchy;
                    if (active && !mb.awoken)
                    {
                        mb.awoken = true;
                        Call(mb, "Awake");
                    }
                    bool on = go.activeInHierarchy && mb.isEnabled && !mb.destroyed;
                    if (on != mb.onEnabled)
                    {
                        mb.onEnabled = on;
                        Call(mb, on ? "OnEnable" : "OnDisable");
                    }
                }
            }
        }

        internal static void DestroyTree(GameObject go)
        {
            List<GameObject> tree = Tree(go).ToList();
            foreach (Component c in tree.SelectMany(o => o.components).ToList())
            {
                DestroyComponent(c);
            }
            foreach (GameObject o in tree)
            {
                o.destroyed = true;
            }
            roots.Remove(go);
            go.transform.Attach(null);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Call(mb, "OnDisable");
                }
                if (mb.awoken)
                {
                    Call(mb, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name);
                }
                methods[(type, name)] = method;
            }
            return method;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo method = Method(target.GetType(), name);
            return method == null || method.GetParameters().Length > 0 ? null : Safe(() => method.Invoke(target, null));
        }

        internal static object Safe(Func<object> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Debug.LogException(e);
                return null;
            }
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (!serialized.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && IsSerializable(f.FieldType)));
                }
                serialized[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>
        /// Unity also serializes fields of custom classes marked Serializable and skips readonly
        /// fields. This stub does neither, so after Instantiate a clone's custom-class fields keep
        /// their constructor values, while public readonly fields are still copied.
        /// </summary>
        static bool IsSerializable(Type type) =>
            type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsArray ||
            (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { routine = routine, owner = owner, name = name, frame = EngineHost.frame };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Safe(() => throw e);
                return;
            }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w)
            {
                c.until = EngineHost.time + w.seconds;
            }
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => EngineHost.time >= c.until - 1e-6,
            WaitUntil u => u.predicate(),
            AsyncOperation op => op.isDone,
            Coroutine inner => inner.done,
            _ => true,
        };

        internal static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                // Only a destroyed owner ends its coroutines here. Unity also stops all of a
                // MonoBehaviour's coroutines when its GameObject is deactivated. In both,
                // disabling the behaviour alone leaves its coroutines running.
                if (!c.owner)
                {
                    c.done = true;
                }
                if (!c.done && c.frame < EngineHost.frame && Ready(c))
                {
                    c.frame = EngineHost.frame;
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
