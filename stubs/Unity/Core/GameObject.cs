// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (Unity engine): a real
// hierarchy of objects and components; messages and coroutines are driven by Host.Frame (Lifecycle.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] internal bool isPrefab;
        bool active = true;
        /// <summary>
        /// This stub accepts any string as a tag and any int as a layer. Unity throws when a tag
        /// that is not defined in its tag list is set, and it reports an error for a layer outside
        /// 0 to 31.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManager.CreationHandle;
            Lifecycle.objects.Add(this);
            var rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, int scene)
        {
            this.name = name;
            sceneHandle = scene;
            Lifecycle.objects.Add(this);
            Attach(rect ? new RectTransform() : new Transform());
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Lifecycle.behaviours.Add(mb);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active || t.gameObject.destroyed) return false;
                    else if (t.parent == null) return !t.gameObject.isPrefab;
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.Refresh(this);
        }

        /// <summary>
        /// The tag is compared as a plain string here, so an undefined tag just gives false. Unity
        /// reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;
        internal void SetActiveSilently(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform r) return r;
                return transform.ReplaceWithRect();
            }
            // Nothing here checks DisallowMultipleComponent, so a second copy of such a component
            // is attached. Unity refuses to add it and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Lifecycle.Activate(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in components) if (c is T t && !c.destroyed) results.Add(t); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var c in Lifecycle.InChildren(transform, includeInactive)) if (c is T t) return t; return default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { foreach (var c in Lifecycle.InChildren(transform, includeInactive)) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); foreach (var c in Lifecycle.InChildren(transform, includeInactive)) if (c is T t) results.Add(t); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { foreach (var c in Lifecycle.InParents(transform, includeInactive)) if (c is T t) return t; return default; }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { var l = new List<T>(); foreach (var c in Lifecycle.InParents(transform, includeInactive)) if (c is T t) l.Add(t); return l.ToArray(); }

        public static GameObject Find(string name)
        {
            foreach (var go in Lifecycle.Live())
                if (go.transform.parent == null && go.activeInHierarchy)
                {
                    if (go.name == name) return go;
                    // A name that starts with '/' gives slash 0, so it is never split into a root
                    // path. Such a name then matches only an object whose whole name equals it.
                    // Unity reads a leading '/' as a path from a root object, as in
                    // "/Monster/Arm/Hand".
                    var slash = name.IndexOf('/');
                    if (slash > 0 && go.name == name.Substring(0, slash))
                    {
                        var t = go.transform.Find(name.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
            foreach (var go in Lifecycle.Live()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go?.name;
        internal override void SetName(string value) { if (go != null) go.name = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy) Lifecycle.EnableChanged(mb);
            }
        }
        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledCalled;
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
