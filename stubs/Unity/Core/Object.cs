// Stand-in for UnityEngine.Object, Resources, ScriptableObject and TextAsset (Unity engine): plain objects with
// Unity's null semantics (a destroyed object compares equal to null); Instantiate copies for real (see Cloner.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] int id = ++nextId;
        [NonSerialized] string objName = "";

        public Object() { if (!(this is GameObject || this is Component)) Lifecycle.loose.Add(this); }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !Dead(exists);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Lifecycle.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Lifecycle.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Lifecycle.FindAll(typeof(T), includeInactive, false)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in Lifecycle.FindAll(type, includeInactive, true)) return o;
            return null;
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type: assets, prefabs and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Lifecycle.loose.ToArray()) if (o is T t && !o.destroyed) list.Add(t);
            foreach (var go in Lifecycle.objects.ToArray())
                if (!go.destroyed)
                {
                    if (go is T g) list.Add(g);
                    foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
                }
            return list.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type makes this throw from Activator.CreateInstance in this stub, unlike
            // Unity, which logs an error and returns null for an abstract ScriptableObject type.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text => content;
        public override string ToString() => content;
    }
}
