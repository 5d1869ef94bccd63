/*
 * Keeps one GameObjectPool per prefab, created the first time that prefab is asked for, and hands
 * getting, preloading and returning of objects to the matching pool. A returned object finds its
 * pool through its createdFrom prefab, and one whose prefab has no pool is logged and destroyed
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;

public class PoolManager
{
	private Dictionary<PoolableObject, GameObjectPool> poolMap;

	public PoolManager()
	{
		poolMap = new Dictionary<PoolableObject, GameObjectPool>();
	}

	/// <summary>
	/// The parent is only used when the pool is created; later calls for the same prefab ignore it.
	/// </summary>
	private GameObjectPool GetPoolForPrefab(PoolableObject _prefab, Transform _parent = null)
	{
		if (!poolMap.ContainsKey(_prefab))
		{
			var newPool = new GameObjectPool(_prefab, _parent);
			poolMap.Add(_prefab, newPool);
		}
		return poolMap[_prefab];
	}

	/// <summary>
	/// Preloading only happens for a prefab with no pool yet; once a pool exists, further calls do
	/// nothing, even with a larger count.
	/// </summary>
	public void Preload(PoolableObject _prefab, Transform _parent = null, int _count = 1)
	{
		if (!poolMap.ContainsKey(_prefab))
		{
			Dev.LogFormat("Preload", "Preload PoolableObject: {0}", _prefab.gameObject.name);
			var pool = GetPoolForPrefab(_prefab, _parent);
			pool.Preload(_count);
		}
	}

	/// <summary>
	/// A null prefab is ignored without a message; a prefab without a PoolableObject component only
	/// logs a warning.
	/// </summary>
	public void PreloadIfPoolable(GameObject _prefab, Transform _parent = null, int _count = 1)
	{
		if (_prefab != null)
		{
			PoolableObject poolable = _prefab.GetComponent<PoolableObject>();
			if (poolable != null)
			{
				Preload(poolable, _parent, _count);
			} else
			{
				Dev.LogWarning("Pooling", "PreloadIfPoolable passed non-poolable prefab:", _prefab.name);
			}
		}
	}

	public PoolableObject GetPooledObject(PoolableObject _prefab)
	{
		var pool = GetPoolForPrefab(_prefab);
		PoolableObject obj = pool.GetPooledObject();
		return obj;
	}

	public void ReturnPooledObject(PoolableObject _obj)
	{
		if (!poolMap.ContainsKey(_obj.createdFrom))
		{
			Debug.LogErrorFormat("No Pool for returned object: {0}", _obj.gameObject.name);
			_obj.gameObject.SetActive(false);
			Object.Destroy(_obj.gameObject);
			return;
		}

		var pool = GetPoolForPrefab(_obj.createdFrom);
		pool.ReturnPooledObject(_obj);
	}

	public void LogPoolSizes(string _channel)
	{
		int totalItems = 0;
		foreach (var pool in poolMap.Values)
		{	totalItems += pool.Count;
			Dev.Log(_channel, pool.ToString());
		}
		Dev.Log(_channel, "Totals:", poolMap.Count, "pools", totalItems, "items");
	}
}
