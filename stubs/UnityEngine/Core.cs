/*
 * Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
 * Behaviour, MonoBehaviour) and its coroutines. It renders nothing; it keeps the life cycle that the
 * game's scripts rely on: Awake and OnEnable when a component is added to an active object, Start
 * before the first Update, Update and LateUpdate each frame, OnDisable and OnDestroy, and coroutines
 * that resume on the frame loop run by Engine (the host side).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextId_ = 1;
        private int id_ = nextId_++;
        internal bool destroyed_;

        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return id_; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed_; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed_; }
        public override int GetHashCode() { return id_; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        /// <summary>
        /// The delay t is ignored in this stub and the object is queued for destruction at once,
        /// unlike Unity, which destroys it only after t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed_ = true; }

        /// <summary>
        /// An empty body in this stub, unlike Unity, which keeps the target and its hierarchy alive
        /// when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) go.transform.SetParent(parent, worldPositionStays);
            return copy;
        }
        /// <summary>
        /// The rotation argument is ignored in this stub and only the position is set, unlike
        /// Unity, which gives the copy both the position and the rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) go.transform.position = position;
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Cloner.CloneHierarchy(go);
            if (original is Component c)
            {
                GameObject copy = Cloner.CloneHierarchy(c.gameObject);
                int index = c.gameObject.components_.IndexOf(c);
                return copy.components_[index];
            }
            Object clone = original.CloneAsset();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Copy of a non-scene object (an asset); subclasses with buffers copy them.</summary>
        protected internal virtual Object CloneAsset()
        {
            Object clone = (Object)MemberwiseClone();
            clone.id_ = nextId_++;
            Engine.Track(clone);
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Engine.Objects(type).FirstOrDefault(o => !(o is Component c) || c.gameObject.activeInHierarchy); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.Objects(typeof(T)).Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).Cast<T>().ToArray(); }

        public Object() { Engine.Track(this); }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components_ = new List<Component>();
        internal bool activeSelf_ = true;
        private Transform transform_;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every GameObject gets a RectTransform in this stub, unlike Unity, where a new
            // GameObject gets a plain Transform.
            transform_ = new RectTransform();
            Attach(transform_);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return transform_; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelf_; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed_ || !activeSelf_) return false;
                Transform p = transform_.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string t) { return tag == t; }

        private void Attach(Component c)
        {
            c.gameObject_ = this;
            components_.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            if (typeof(Transform).IsAssignableFrom(type)) return transform_;
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.name = name;
            if (activeInHierarchy) Lifecycle.Activate(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components_) if (!c.destroyed_ && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components_) if (!c.destroyed_ && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components_.Where(c => !c.destroyed_ && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components_.Where(c => !c.destroyed_ && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children_.ToArray()) Collect(child.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform_; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !c.Equals(null)) return c;
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.HierarchyChanged(this, now);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components_.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo m = Lifecycle.Find(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Inactive GameObjects can be found here, because FindObjectsOfType filters only
        /// components by activeInHierarchy; Unity's GameObject.Find returns active objects only.
        /// </summary>
        public static GameObject Find(string name) { return FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name); }

        internal override void DestroyNow()
        {
            if (destroyed_) return;
            if (activeInHierarchy) Lifecycle.HierarchyChanged(this, false);
            foreach (Transform child in transform_.children_.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components_.ToArray()) c.DestroyComponent();
            transform_.SetParent(null);
            base.DestroyNow();
        }
    }

    public partial class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject { get { return gameObject_; } }
        public Transform transform { get { return gameObject_.transform; } }
        public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }
        public override string name { get { return gameObject_ != null ? gameObject_.name : base.name; } set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; } }

        public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject_.GetComponentInParent<T>(); }
        public bool CompareTag(string t) { return gameObject_.CompareTag(t); }
        public void SendMessage(string methodName) { gameObject_.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject_.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject_.SendMessage(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (this is Transform) { gameObject_.DestroyNow(); return; }
            DestroyComponent();
        }

        internal void DestroyComponent()
        {
            if (destroyed_) return;
            // OnDisable runs here only if Start has already run, unlike Unity, which calls
            // OnDisable on destroy for any enabled behaviour on an active object, whether or not
            // Start has run.
            if (this is Behaviour b && b.started_ && gameObject_.activeInHierarchy && b.enabled) Lifecycle.Call(this, "OnDisable");
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.awoken_) Lifecycle.Call(this, "OnDestroy");
            }
            destroyed_ = true;
            gameObject_.components_.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        private bool enabled_ = true;
        internal bool started_, awoken_, enabledCalled_;

        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (gameObject_ != null && gameObject_.activeInHierarchy)
                {
                    if (value) Lifecycle.Activate(this);
                    else if (enabledCalled_) { enabledCalled_ = false; Lifecycle.Call(this, "OnDisable"); }
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines_ = new List<Coroutine>();
        internal bool startPending_;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            Coroutine c = new Coroutine(this, routine);
            coroutines_.Add(c);
            Engine.StartRoutine(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Lifecycle.Find(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }

        // only the behaviour that started a routine stops it
        public void StopCoroutine(Coroutine routine) { if (routine != null && coroutines_.Contains(routine)) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines_.ToArray()) if (c.Runs(routine)) c.Stop();
        }
        /// <summary>
        /// An empty body in this stub, unlike Unity, which stops the coroutines that this behaviour
        /// started by that method name.
        /// </summary>
        public void StopCoroutine(string methodName) { }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines_.ToArray()) c.Stop(); }

        /// <summary>
        /// Invoke is built as a coroutine in this stub, so StopAllCoroutines and StopCoroutine also
        /// cancel pending Invokes; in Unity, Invoke is separate from coroutines.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            StartCoroutine(InvokeLater(methodName, time));
        }
        private IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Lifecycle.Call(this, methodName);
        }
        /// <summary>
        /// All coroutines of the behaviour are stopped here, unlike Unity, where CancelInvoke
        /// cancels only Invoke calls and leaves coroutines running.
        /// </summary>
        public void CancelInvoke() { StopAllCoroutines(); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Finds and calls the engine messages (Awake, Start, Update ...) by name.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache_ = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (cache_)
            {
                if (cache_.TryGetValue((type, name), out MethodInfo found)) return found;
                MethodInfo m = null;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                }
                cache_[(type, name)] = m;
                return m;
            }
        }

        public static object Call(Component c, string name, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return null;
            object result;
            try
            {
                result = m.Invoke(c, m.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine && c is MonoBehaviour mb && !c.destroyed_) mb.StartCoroutine(routine);
            return result;
        }

        /// <summary>Awake (once) and OnEnable for a component whose object is active.</summary>
        public static void Activate(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken_)
            {
                b.awoken_ = true;
                Call(c, "Awake");
                if (c.destroyed_ || !c.gameObject.activeInHierarchy) return;
            }
            if (b.enabled && !b.enabledCalled_)
            {
                b.enabledCalled_ = true;
                Call(c, "OnEnable");
                if (!b.started_ && c is MonoBehaviour mb && !mb.startPending_)
                {
                    mb.startPending_ = true;
                    Engine.QueueStart(mb);
                }
            }
        }

        public static void HierarchyChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (Component c in go.components_.ToArray()) if (!c.destroyed_ && go.activeInHierarchy) Activate(c);
            }
            else
            {
                foreach (Component c in go.components_.ToArray())
                {
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c is Behaviour b && b.enabledCalled_) { b.enabledCalled_ = false; Call(c, "OnDisable"); }
                }
            }
            foreach (Transform child in go.transform.children_.ToArray())
            {
                if (child.gameObject.activeSelf) HierarchyChanged(child.gameObject, active);
            }
        }
    }

    /// <summary>Deep copy of a GameObject hierarchy; references inside it point at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyObjects(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component c && !(c is Transform)) RemapFields(pair.Value, c.GetType(), map);
            }
            root.name = original.name + "(Clone)";
            // clones wake up like freshly loaded objects
            if (root.activeInHierarchy) Lifecycle.HierarchyChanged(root, true);
            return root;
        }

        private static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActive(false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.tag = original.tag;
            copy.layer = original.layer;
            ((RectTransform)copy.transform).CopyFrom((RectTransform)original.transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Component c in original.components_)
            {
                if (c is Transform || c.destroyed_) continue;
                Component cc = (Component)c.CloneAsset();
                cc.gameObject_ = copy;
                if (cc is Behaviour b) { b.started_ = b.awoken_ = b.enabledCalled_ = false; }
                if (cc is MonoBehaviour mb)
                {
                    mb.startPending_ = false;
                    mb.coroutines_ = new List<Coroutine>();
                }
                copy.components_.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children_) CopyObjects(child.gameObject, copy.transform, map);
            // restore the active flag without running the life cycle (the root is woken up by the caller)
            copy.activeSelf_ = original.activeSelf;
            return copy;
        }

        private static void RemapFields(object target, Type type, Dictionary<Object, Object> map)
        {
            // the engine's own base classes hold no references to remap
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    f.SetValue(target, Remap(f.GetValue(target), f.FieldType, map, 0));
                }
            }
        }

        private static object Remap(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : value;
            Type vt = value.GetType();
            if (value is Array arr && !vt.GetElementType().IsPrimitive)
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), vt.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value) list.Add(Remap(item, vt.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            if (vt.IsClass && vt.IsSerializable && !(value is string) && !(value is Delegate) && vt.Assembly != typeof(object).Assembly
                && !typeof(IEnumerable).IsAssignableFrom(vt) && vt.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(vt);
                foreach (FieldInfo f in AllFields(vt)) f.SetValue(copy, Remap(f.GetValue(value), f.FieldType, map, depth + 1));
                return copy;
            }
            return value;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds_;
        public WaitForSeconds(float seconds) { seconds_ = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate_;
        public WaitUntil(Func<bool> predicate) { predicate_ = predicate; }
        public override bool keepWaiting { get { return !predicate_(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; } = true;
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner_;
        private readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
        private object waiting_;
        private float resumeAt_;
        private int yieldFrame_;
        internal bool done_;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            owner_ = owner;
            stack_.Push(routine);
        }

        internal bool Runs(IEnumerator routine) { return stack_.Contains(routine); }
        internal bool WaitsForEndOfFrame { get { return waiting_ is WaitForEndOfFrame; } }

        internal void Stop()
        {
            done_ = true;
            owner_.coroutines_.Remove(this);
        }

        /// <summary>True when what the routine waits for is over, so it may run on.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (done_) return false;
            switch (waiting_)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return Time.time >= resumeAt_;
                case Coroutine c: return c.done_;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate falls into this case, so it resumes on the next frame, unlike
                // Unity, which resumes it after the next FixedUpdate.
                default: return Time.frameCount > yieldFrame_;
            }
        }

        /// <summary>Runs the routine on up to its next wait.</summary>
        internal void Step()
        {
            while (!done_)
            {
                if (owner_.destroyed_) { Stop(); return; }
                IEnumerator top = stack_.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done_) return;
                if (!more)
                {
                    stack_.Pop();
                    if (stack_.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack_.Push(nested);
                    continue;
                }
                waiting_ = current;
                yieldFrame_ = Time.frameCount;
                if (current is WaitForSeconds w) resumeAt_ = Time.time + w.seconds_;
                if ((current is Coroutine || current is AsyncOperation) && Ready(false)) continue;
                return;
            }
        }
    }
}
