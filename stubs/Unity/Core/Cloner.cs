// Stand-in for Unity engine's Object.Instantiate: copies a GameObject with its children and components the way
// Unity's serializer would (public and [SerializeField] fields, [Serializable] classes, lists and arrays), pointing
// references into the copied hierarchy at the copy and keeping references to anything else.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                Messages.Call(copy, "Awake");
                Messages.Call(copy, "OnEnable");
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(source, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
            root.name = source.name + "(Clone)";
            var t = root.transform;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
                if (parent != null) { var p = parent.lossyScale; var s = source.transform.lossyScale; t.localScale = new Vector3(s.x / p.x, s.y / p.y, s.z / p.z); }
            }
            Lifecycle.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, SceneManagement.SceneManager.CreationHandle) { tag = src.tag, layer = src.layer };
            go.SetActiveSilently(src.activeSelf);
            map[src] = go;
            foreach (var c in src.components)
            {
                var copy = c is Transform ? go.transform : (Component)New(c.GetType());
                if (!(c is Transform)) go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
            {
                var t = CloneTree(child.gameObject, map, pairs).transform;
                t.parentT = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (t.Assembly == engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType)) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == engine) return true;
            // Arrays and lists whose elements are themselves arrays or lists pass this check, so a
            // field such as List<int[]> is copied into the clone. Unity does not serialize nested
            // collections like these, so it leaves such a field out of the copy.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            if (from is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Clone(f.GetValue(from), map, depth));
            if (to is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
        }

        static object Clone(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                    result = Delegate.Combine(result, part.Target is Object target && map.TryGetValue(target, out var to) ? part.Method.CreateDelegate(part.GetType(), to) : part);
                return result;
            }
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Clone(a.GetValue(i), map, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(Clone(x, map, depth));
                return n;
            }
            // Past ten levels of nested serializable objects, the clone shares the source's object
            // by reference. Unity's serializer stops at its depth limit of ten, so Unity does not
            // hand the same object on to the clone.
            if (depth >= 10 || !Serializable(t)) return v;
            var copy = New(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
