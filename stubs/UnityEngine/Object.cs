// Stand-in for UnityEngine.Object (UnityEngine.CoreModule): identity, destruction, Instantiate (clones a hierarchy
// and its serialized fields, remapping references into the clone) and the Find helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        string objectName;
        internal bool destroyed;
        public HideFlags hideFlags { get; set; }

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return !la && !lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t > 0) EngineLoop.Schedule(t, () => Destroy(obj, 0f));
            else EngineLoop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) EngineLoop.DestroyNow(obj); }
        /// <summary>
        /// allowAssets is ignored here, so assets are destroyed like any other object; Unity
        /// refuses to destroy an asset unless allowAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowAssets) => DestroyImmediate(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.sceneName = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);

        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original) where T : Object => InstantiateAsync(original, 1, null);
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, Transform parent) where T : Object => InstantiateAsync(original, 1, parent);
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, int count) where T : Object => InstantiateAsync(original, count, null);
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, int count, Transform parent) where T : Object
        {
            var op = new AsyncInstantiateOperation<T>();
            // Unity integrates the clones on a later frame; the operation completes then.
            EngineLoop.NextFrame(() =>
            {
                var result = new T[count];
                for (int i = 0; i < count; i++) result[i] = Instantiate(original, parent);
                op.Result = result;
                op.Complete();
            });
            return op;
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                Cloner.CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            if (original is not GameObject && original is not Component)
            {
                return Cloner.ShallowAsset(original);
            }
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            using (EngineLoop.SuspendActivation())
            {
                clone = Cloner.CloneHierarchy(srcGo, map);
                clone.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && sc is not Transform) Cloner.CopyFields(sc, pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, worldStays);
                else clone.sceneName = SceneManagement.SceneManager.ActiveSceneName;
                if (pos.HasValue) clone.transform.position = pos.Value;
                if (rot.HasValue) clone.transform.rotation = rot.Value;
            }
            EngineLoop.ActivateTree(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => EngineLoop.FindAll(typeof(T), includeInactive).OfType<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        /// <summary>
        /// The sort mode is ignored, so results come in the order EngineLoop.FindAll gives them;
        /// Unity sorts them by instance ID when InstanceID is passed.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindAll(type, false).ToArray();
    }

    /// <summary>Copies serialized state the way Unity's Instantiate does.</summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true);
            go.activeSelfFlag = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform.CopyLocal(src.transform, go.transform);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var nc = go.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
            {
                var cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParentInternal(go.transform);
                Transform.CopyLocal(child, cc.transform);
            }
            return go;
        }

        static readonly ConditionalWeakTable<Type, FieldInfo[]> fieldCache = new();

        internal static FieldInfo[] SerializedFields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var cur = t; cur != null && cur != typeof(Object) && cur != typeof(object); cur = cur.BaseType)
            {
                foreach (var fi in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) continue;
                    // Compiler-generated backing fields are skipped, so an auto-property marked
                    // [field: SerializeField] is not copied to a clone here, while Unity
                    // serializes and copies it.
                    if (fi.Name.Contains('<')) continue;
                    bool ser = fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || fi.IsDefined(typeof(SerializeReference), true);
                    if (ser || cur.Namespace?.StartsWith("UnityEngine") == true || cur.Namespace?.StartsWith("TMPro") == true) list.Add(fi);
                }
            }
            f = list.ToArray();
            fieldCache.AddOrUpdate(t, f);
            return f;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var fi in SerializedFields(src.GetType()))
            {
                if (fi.DeclaringType == typeof(Component) || fi.DeclaringType == typeof(Behaviour) || fi.DeclaringType == typeof(MonoBehaviour)) continue;
                var v = CopyValue(fi.GetValue(src), map, fi.DeclaringType.Namespace?.StartsWith("UnityEngine") == true || fi.DeclaringType.Namespace?.StartsWith("TMPro") == true);
                if (!ReferenceEquals(v, Skip)) fi.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engineField)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            // A delegate in a script's own field is carried to the clone by reference, whereas
            // Unity does not serialize delegates, so its clone keeps whatever value its own
            // constructor gave.
            if (v is Delegate) return engineField ? null : v;
            if (v is UnityEngine.Events.UnityEventBase ev) return ev.CloneFor(map);
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, engineField), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, engineField));
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !(v is IDictionary))
            {
                // The map makes fields that point to one serializable object share a single copy
                // in the clone, whereas Unity serializes plain serializable classes by value
                // unless SerializeReference is used, so each such field would get its own copy.
                if (map.TryGetValue(v, out var done)) return done;
                var copy = Activator.CreateInstance(t);
                map[v] = copy;
                foreach (var fi in SerializedFields(t))
                {
                    var fv = CopyValue(fi.GetValue(v), map, engineField);
                    if (!ReferenceEquals(fv, Skip)) fi.SetValue(copy, fv);
                }
                return copy;
            }
            // Not serialized by Unity: a clone keeps the value its own constructor gave it.
            return engineField ? v : Skip;
        }

        internal static Object ShallowAsset(Object o)
        {
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(o.GetType());
            for (var cur = o.GetType(); cur != null && cur != typeof(object); cur = cur.BaseType)
                foreach (var fi in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    fi.SetValue(copy, fi.GetValue(o));
            copy.destroyed = false;
            return copy;
        }
    }

    public class AsyncInstantiateOperation<T> : AsyncOperation
    {
        public T[] Result { get; internal set; }
        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : System.Runtime.CompilerServices.INotifyCompletion
        {
            readonly AsyncInstantiateOperation<T> op;
            public Awaiter(AsyncInstantiateOperation<T> op) { this.op = op; }
            public bool IsCompleted => op.isDone;
            public T[] GetResult() => op.Result;
            public void OnCompleted(Action continuation) { if (op.isDone) continuation(); else op.completed += _ => continuation(); }
        }
    }
}
