// What the Unity editor would have filled in: inspector values set by name, and blank stand-ins for
// the art and UI objects a built component refers to, so Awake/Start find what the scene held.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Placeholders
{
    const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>Sets an inspector field (public or private, declared on the type or a base) by name.</summary>
    public static T Set<T>(this T target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, Inst);
            if (f != null) { f.SetValue(target, value); return target; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A child object of parent (added under it before any component, so a prefab's child wakes with the prefab).</summary>
    public static GameObject Child(Transform parent, string name, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(Transform parent, string name = null) where T : Component
        => Child(parent, name ?? typeof(T).Name, typeof(RectTransform).IsAssignableFrom(typeof(T)) || IsUI(typeof(T))).AddComponent<T>();

    /// <summary>Fields the game assigns itself while it runs (the scene leaves them empty): no placeholder.</summary>
    static readonly HashSet<string> setByGame = new HashSet<string>
    {
        "TurnManager.minesManaStash", "UIManager.currentTutorialPopup", "UIManager.selectedClassPanel", "ControlManager.activeTextInput",
        "ScriptedActionList.currentAction", "UseInteractibleSO.myInteractible", "DoorControlsTerminal.myDoor", "MissionPolaroid.myChapter",
    };

    static bool IsUI(Type t) => (t.Namespace ?? "").StartsWith("UnityEngine.UI") || (t.Namespace ?? "").StartsWith("TMPro") || (t.Namespace ?? "").StartsWith("Wizards.UI");

    static bool Serialized(FieldInfo f) =>
        !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
        && !typeof(Delegate).IsAssignableFrom(f.FieldType);

    /// <summary>
    /// Fills the still-null serialized fields of target as Unity's serializer and a finished scene would:
    /// strings, lists, arrays and [Serializable] classes are never null; a reference to a component or
    /// GameObject gets a blank child under owner (one already in root's hierarchy is used instead, but a
    /// button field gets a control of its own), a
    /// ScriptableObject a blank instance, a "...Prefab" field a prefab root of its own, other assets (clips, sprites, materials) a blank one. Placeholders
    /// are filled in turn, down to depth levels; placeholders of the game's own behaviours start inactive, and
    /// level objects (people, saved prefabs) and the fields the game sets itself get none.
    /// </summary>
    public static void Fill(object target, Transform owner, Transform root, int depth = 2)
    {
        for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(Inst))
            {
                if (!Serialized(f) || setByGame.Contains(t.Name + "." + f.Name)) continue;
                var v = f.GetValue(target);
                if (v is Object o ? o != null : v != null)
                {
                    if (depth > 0 && v != null && !(v is Object) && !(v is string) && !f.FieldType.IsValueType && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
                        Fill(v, owner, root, depth - 1);
                    continue;
                }
                var made = Make(f.FieldType, f.Name, owner, root, depth);
                if (made != null) f.SetValue(target, made);
            }
    }

    static object Make(Type type, string name, Transform owner, Transform root, int depth)
    {
        if (type == typeof(string)) return "";
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition) return null;
        // A field named "...Prefab" holds a prefab: a root of its own, out of the scene, that wakes when instantiated.
        bool prefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
        if (prefab && depth > 0)
        {
            var root2 = new GameObject(name, typeof(RectTransform));
            Host.MakePrefab(root2);
            if (type == typeof(GameObject)) return root2;
            var pc = root2.AddComponent(type);
            Fill(pc, root2.transform, root2.transform, depth - 1);
            return pc;
        }
        if (type == typeof(GameObject)) return Child(owner, name, true);
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (depth <= 0) return null;
            if (typeof(Wizards.Interactive.ActiveObject).IsAssignableFrom(type) || typeof(Wizards.SaveSystem.AbstractSaveBehaviour).IsAssignableFrom(type)) return null;
            if (root != null && type.Assembly == typeof(Managers).Assembly && !typeof(Button).IsAssignableFrom(type)) { var found = root.gameObject.GetComponentInChildren(type, true); if (found != null) return found; }
            var go = Child(owner, name, true);
            // The game's own behaviours stand by inactive: they wake only if the game shows them.
            if (type.Assembly == typeof(Managers).Assembly) go.SetActive(false);
            var c = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
            Fill(c, go.transform, root, depth - 1);
            return c;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            if (depth <= 0) return null;
            var so = ScriptableObject.CreateInstance(type);
            so.name = name;
            Fill(so, owner, root, depth - 1);
            return so;
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            try { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; }
            catch (MissingMethodException) { return null; }
        }
        if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System") && depth > 0)
        {
            try { var v = Activator.CreateInstance(type, true); Fill(v, owner, root, depth - 1); return v; }
            catch (MissingMethodException) { return null; }
        }
        return null;
    }
}
