using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// this class maintains a list of active poolable objects and returns them to the pool
/// at appropriate times
///
/// when an active poolable object is gotten, it is added to an "active list". when the
/// manager swaps the lists, the active list is converted to a "stale list", to indicate
/// they aren't being used actively. when the manager requests an active object, if a stale
/// object is available, that gets reused, before falling back to pulling from the object pool
///
/// from the perspective of the user, it appears that objects are returned to the pool.
/// if their internal implementation requires objects no longer in the active list to disable
/// themselves, they can do that whenever they want after the active list swap. it will not
/// happen automatically
///
/// example: an effect object that plays a particle system, disabling itself when the particle
/// system stops. after a swap, calling GetInstance will return the current effect again. it will
/// be in the middle of disabling itself, though, so user must call SetActive(true) after every
/// GetInstance
/// </summary>
public class ActivePoolableList<T> where T : PoolableObject
{
    private readonly T prefab;

    private List<T> activeList;
    private List<T> staleList;
    private int reusedCount;

    public IEnumerable<T> ActiveItems { get { return activeList; } }

    /// <param name="_container">container serves two purposes -- it tells the pool where to put the prefabs between uses,
    /// and it serves as the reference for the localScale of all gameobjects spawned. it should probably just be the
    /// level container, but you could also use a transform with a bigger or smaller localScale to spawn these smaller
    /// or bigger.</param>
    public ActivePoolableList(T _prefab, Transform _container)
    {
        prefab = _prefab;
        // Warms the pool with one instance of the prefab, placed under the container.
        Managers.Pool.Preload(prefab, _container, 1);
        activeList = new List<T>();
        staleList = new List<T>();
        reusedCount = 0;
    }

    /// <summary>
    /// Stale entries before reusedCount were handed out again by GetInstance and now sit in the
    /// active list, so only the remaining ones go back to the pool.
    /// </summary>
    public void PoolStaleObjects()
    {
        for (int i = reusedCount; i < staleList.Count; i++)
        {
            Managers.Pool.ReturnPooledObject(staleList[i]);
        }
        staleList.Clear();
        reusedCount = 0;
    }

    public T GetInstance()
    {
        T newObject;
        // Stale objects are reused in order. reusedCount marks how many have been handed back out
        // since the last swap.
        if (reusedCount < staleList.Count)
        {
            newObject = staleList[reusedCount];
            reusedCount++;
        }
        else
        {
            newObject = (T)Managers.Pool.GetPooledObject(prefab);
        }
        activeList.Add(newObject);
        return newObject;
    }

    /// <summary>
    /// Call once per cycle. What was active becomes stale, and the emptied stale list becomes the
    /// new active list, so the two lists are recycled rather than reallocated.
    /// </summary>
    public void SwapActive()
    {
        // Normally PoolStaleObjects has already emptied the stale list. If it has not, the list is
        // flushed here so those objects are returned before the swap overwrites the list.
        if (staleList.Count > 0)
        {
            Dev.Log("ActivePoolableList", "Swapping active/stale lists while stale list has contents");
            PoolStaleObjects();
        }
        var temp = staleList;
        staleList = activeList;
        activeList = temp;
    }
}
