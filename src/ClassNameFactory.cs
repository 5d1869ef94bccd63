using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Finds every concrete subclass of T in the game's assembly and builds one from its class name,
/// the name that level files save.
/// </summary>
public class ClassNameFactory<T> where T : class
{
    protected readonly Dictionary<string, Type> typeMap;

    public IEnumerable<string> Names => typeMap.Keys;

    public ClassNameFactory()
    {
        typeMap = typeof(T).Assembly.GetTypes()
            .Where(_type => _type.IsClass && !_type.IsAbstract && !_type.IsGenericTypeDefinition && typeof(T).IsAssignableFrom(_type))
            .ToDictionary(_type => _type.Name);
    }

    /// <summary>
    /// Returns null when no subclass has that name.
    /// </summary>
    public Type GetTypeFromName(string _name)
    {
        if (_name != null && typeMap.TryGetValue(_name, out Type _type))
        {
            return _type;
        }
        return null;
    }

    /// <summary>
    /// The type needs a public parameterless constructor. An unknown name is logged and gives null.
    /// </summary>
    public T CreateInstance(string _name)
    {
        Type _type = GetTypeFromName(_name);
        if (_type == null)
        {
            Dev.LogError("ClassNameFactory", "No", typeof(T).Name, "named", _name);
            return null;
        }
        return (T)Activator.CreateInstance(_type);
    }
}

/// <summary>
/// The same lookup for components: the class is added to a GameObject instead of constructed.
/// </summary>
public class ClassNameComponentFactory<T> : ClassNameFactory<T> where T : UnityEngine.Component
{
    public T AddComponent(UnityEngine.GameObject _object, string _name)
    {
        Type _type = GetTypeFromName(_name);
        if (_type == null)
        {
            Dev.LogError("ClassNameFactory", "No", typeof(T).Name, "named", _name);
            return null;
        }
        return (T)_object.AddComponent(_type);
    }
}
