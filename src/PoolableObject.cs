using UnityEngine;

/// <summary>
/// A component that GameObjectPool can reuse. createdFrom is the prefab the instance was cloned
/// from, and is also the key of the pool it returns to.
/// </summary>
public interface PoolableObject
{
    PoolableObject createdFrom { get; set; }

    GameObject gameObject { get; }

    /// <summary>
    /// Called when the object is handed out by its pool.
    /// </summary>
    void EnableObject();

    /// <summary>
    /// Called when the object goes back into its pool, and once when it is first created.
    /// </summary>
    void DisableObject();
}
