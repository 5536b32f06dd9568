// Stand-in for UnityEngine.GameObject (UnityEngine.CoreModule): components, activation, tags and Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps an object's components in one list, with its transform created first, and answers
    /// component lookups, activation, tags, SendMessage and Find from that list and the transform
    /// hierarchy, while creation, activation changes and added components are passed to EngineLoop.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal string sceneName;
        readonly Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool clone)
        {
            this.name = name;
            // Every object gets a RectTransform here, even one with no UI, where Unity gives plain
            // objects a Transform.
            tr = new RectTransform();
            tr.gameObjectRef = this;
            components.Add(tr);
            sceneName = SceneManagement.SceneManager.ActiveSceneName;
            EngineLoop.RegisterRoot(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, where Unity throws when a tag that is not defined
        /// in the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetSceneByName(tr.root.gameObject.sceneName);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            activeSelfFlag = value;
            EngineLoop.RefreshTree(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            var c = AddComponentInternal(type);
            EngineLoop.Refresh(c);
            return c;
        }
        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return tr;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in components) if (Alive(c) && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) => components.FirstOrDefault(c => Alive(c) && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && (component is not Object o || Alive(o)); }
        public T[] GetComponents<T>() => components.Where(c => Alive(c)).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray())
            {
                var m = c.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // A method name that no component has is ignored silently here, where Unity's
                // default SendMessage logs an error that the message has no receiver.
                if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        public static GameObject Find(string name)
        {
            foreach (var root in EngineLoop.Roots())
            {
                if (!root.activeInHierarchy) continue;
                var found = FindActive(root, name);
                if (found != null) return found;
            }
            return null;
        }
        static GameObject FindActive(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return null;
            if (name.Contains('/'))
            {
                var t = go.transform.Find(name.TrimStart('/'));
                if (t != null && t.gameObject.activeInHierarchy && (!name.StartsWith("/") || go.transform.parent == null)) return t.gameObject;
                if (go.name == name.TrimStart('/').Split('/')[0] && name.Split('/').Length > 1)
                {
                    var rest = go.transform.Find(string.Join("/", name.TrimStart('/').Split('/').Skip(1)));
                    if (rest != null && rest.gameObject.activeInHierarchy) return rest.gameObject;
                }
            }
            else if (go.name == name) return go;
            foreach (Transform child in go.transform)
            {
                var f = FindActive(child.gameObject, name);
                if (f != null) return f;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.AllObjects(false).Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef?.name; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        public bool CompareTag(string t) => gameObjectRef.tag == t;
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public Component GetComponent(string type) => gameObjectRef.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObjectRef.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObjectRef.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => gameObjectRef.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObjectRef.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, live, started;
        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; EngineLoop.Refresh(this); }
        }
        public bool isActiveAndEnabled => live;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }
}
