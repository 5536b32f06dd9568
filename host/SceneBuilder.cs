// Builds scene objects in code (there are no scene files): explicit objects and prefabs, then a generic filler
// that gives every still-empty serialized reference an object of its field's type, as a scene would hold one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class SceneBuilder
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A new object under a parent (or at the scene root) with the given components.</summary>
        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

        /// <summary>The scene's container of prefabs: an inactive root, so its objects never wake; their clones do.</summary>
        public static Transform Prefabs
        {
            get
            {
                var root = EngineLoop.Roots().FirstOrDefault(r => r.name == "[Prefabs]" && r.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene());
                if (root == null) { root = new GameObject("[Prefabs]"); root.SetActive(false); }
                return root.transform;
            }
        }

        /// <summary>A prefab: an object kept in the prefab container.</summary>
        public static GameObject Prefab(string name, params Type[] components) => Obj(name, Prefabs, components);

        /// <summary>A text element (what a label in the scene holds).</summary>
        public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
        {
            var t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>A blank 4×4 sprite standing in for art that is not in the repository, named after it.</summary>
        public static Sprite Blank(string name)
        {
            var sprite = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>Sets a serialized field by name (as the Inspector does).</summary>
        public static void Set(Component c, string field, object value)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(c, value); return; }
            }
            throw new MissingFieldException(c.GetType().Name, field);
        }

        public static object Get(Component c, string field)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(c);
            }
            throw new MissingFieldException(c.GetType().Name, field);
        }

        /// <summary>Objects the scene shares by field name (as one Inspector reference used by many components):
        /// the filler uses them for empty fields of that name before making anything new.</summary>
        public static readonly Dictionary<string, UnityEngine.Object> Shared = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers an object under one or more field names.</summary>
        public static T Share<T>(T value, params string[] names) where T : UnityEngine.Object
        {
            foreach (var n in names) Shared[n] = value;
            return value;
        }

        static UnityEngine.Object FromShared(Type type, string name)
        {
            if (!Shared.TryGetValue(name, out var value) || !value) return null;
            var go = value as GameObject ?? (value as Component)?.gameObject;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(GameObject)) return go;
            if (typeof(Component).IsAssignableFrom(type) && go != null) return go.GetComponent(type);
            return null;
        }

        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            [typeof(TMP_Text)] = typeof(TextMeshProUGUI),
            [typeof(Graphic)] = typeof(Image),
            [typeof(MaskableGraphic)] = typeof(Image),
            [typeof(Selectable)] = typeof(Button),
            [typeof(Transform)] = null,
            [typeof(RectTransform)] = null,
        };

        /// <summary>Fills the empty serialized references of every game component under the root (not its prefabs'
        /// contents twice): GameObject fields get a child object, component fields a child with that component,
        /// ScriptableObject fields a fresh asset, materials a material. Prefab fields (named "…prefab…") get an
        /// object in the prefab container.</summary>
        public static void FillAll(GameObject root)
        {
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).ToList()) Fill(c, 0);
        }

        public static void Fill(Component c, int depth)
        {
            var asm = c.GetType().Assembly;
            if (asm != typeof(SceneBuilder).Assembly && asm.GetName().Name != "Assembly-CSharp") return;
            foreach (var f in UnityEngine.JsonUtility.Fields(c.GetType()).Where(f => f.DeclaringType.Assembly.GetName().Name == "Assembly-CSharp"))
            {
                var type = f.FieldType;
                if (!typeof(UnityEngine.Object).IsAssignableFrom(type)) continue;
                var current = f.GetValue(c) as UnityEngine.Object;
                if (current) continue;
                var value = FromShared(type, f.Name) ?? Make(type, f.Name, c.transform, depth);
                if (value != null) f.SetValue(c, value);
            }
        }

        static UnityEngine.Object Make(Type type, string name, Transform owner, int depth)
        {
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            Transform parent = prefab ? Prefabs : owner;
            if (type == typeof(GameObject)) return Obj(name, parent);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Obj(name, parent).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (concrete.TryGetValue(type, out var ct)) type = ct ?? type;
                if (type.IsAbstract || type.IsInterface) return null;
                var go = Obj(name, parent, type);
                var comp = go.GetComponent(type);
                if (depth < 1 && comp is MonoBehaviour) Fill(comp, depth + 1);
                return comp;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (type == typeof(Material)) return new Material(Shader.Find("UI/Default")) { name = name };
            return null;
        }
    }
}
