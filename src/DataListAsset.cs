/*
 * Keeps a serialized list in step with every asset of type T that Dev.FindAssets returns, and
 * AutoRefresh returns true when it had to create or refill the list so the caller knows to save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class DataListAsset<T> : ScriptableObject, Dev.IAutoRefresh where T : Object 
{
	[SerializeField]
	protected List<T> list;
	public IReadOnlyList<T> assets => list;

	public virtual bool AutoRefresh()
	{
		bool needsSave = false;
		if (list == null)
		{
			list = new List<T>();
			needsSave = true;
		}

		IEnumerable<T> storedMasters = Dev.FindAssets<T>();
		if (storedMasters.Count() != list.Count ||
			!storedMasters.HashSetEquals(list))
		{
			list.Clear();
			list.AddRange(storedMasters);
			needsSave = true;
		}

		return needsSave;
	}
}
