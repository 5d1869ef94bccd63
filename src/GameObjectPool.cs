using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of abitrary Gameobjects kept around to reuse.
/// </summary>
public class GameObjectPool
{
    private readonly Stack<PoolableObject> pooledObjects;
    private readonly PoolableObject prefab;     // Cannot be a gameobject since we need to call GetComponent repeatedly
    private readonly Transform parent;
        
    public int Count { get { return pooledObjects.Count; } }

    public GameObjectPool(PoolableObject _prefab, Transform _parent = null) {
        // Enable and disable go through one component, so a prefab with several is reported but
        // still accepted.
        var pools = _prefab.gameObject.GetComponents<PoolableObject>();
        if (pools.Length > 1) {
            Debug.LogErrorFormat("Prefab {0} has multiple PoolableObject components: {1}.  Only one will be called for Enable/Disable",
                _prefab.gameObject.name,
                Array.ConvertAll(pools, p => p.gameObject.name));
        }

        prefab = _prefab;
        parent = _parent;
        pooledObjects = new Stack<PoolableObject>();
    }

    /// <summary>
    /// Create _count objects in advance and put them in the pool 
    /// using the clone constructor.  Intially these objects
    /// will be created in Reset-mode.
    /// </summary>
    /// <param name="_count"></param>
    public void Preload(int _count) {
        for (int i = 0; i < _count; i++) {
            var newPoolObj = CreateNewInstance();
            pooledObjects.Push(newPoolObj);
        }
    }

    /// <summary>
    /// Returns an obj popped off of the pool, if there are any,
    /// otherwise creates a new one.
    /// </summary>
    /// <returns></returns>
    public PoolableObject GetPooledObject() {
        PoolableObject result = null;
        // Pops until a non-null entry is found, skipping pooled objects that were destroyed while
        // in the pool.
        for (; result == null && pooledObjects.Count > 0; result = pooledObjects.Pop()) {}

        if (result == null) {
            result = CreateNewInstance();
        }

        return result;
    }

    public void ReturnPooledObject(PoolableObject _obj) {
        // Objects from another prefab are rejected and left as they are, so each pool only ever
        // holds clones of its own prefab.
        if (!ReferenceEquals(_obj.createdFrom, prefab)) {
            Debug.LogErrorFormat("Tried to pool {0}, but created from {1} != {2}",
                _obj.gameObject.name,
                _obj.createdFrom.gameObject.name,
                prefab.gameObject.name
            );
            return;
        }

        _obj.DisableObject();
        _obj.gameObject.transform.SetParent(parent);
        pooledObjects.Push(_obj);
    }

    private PoolableObject CreateNewInstance() {
        var newObj = UnityEngine.Object.Instantiate(prefab.gameObject);
        newObj.transform.SetParent(parent);
        var newPoolObj = newObj.GetComponent<PoolableObject>();
        if (newPoolObj == null) {
            Debug.LogErrorFormat("New PoolableObject {0} doesn't have a PoolableObject component", newObj.name);
        }
        // Marks the clone so ReturnPooledObject can check it came from this pool's prefab.
        newPoolObj.createdFrom = prefab;
        // New instances start disabled whether they are preloaded or handed out straight away.
        newPoolObj.DisableObject();
        return newPoolObj;
    }

    public override string ToString()
    {
        return string.Format("{0}: {1}", prefab.gameObject.name, pooledObjects.Count);
    }
}
