using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.Interactive
{
	/// <summary>
	/// A path consisting of a list of adjacent points.
	/// </summary>
	public class ListPath : IPath
	{
		/// <summary>
		/// Points are held in order; AppendPath swaps this for a List copy when it is not already a
		/// List, so an array passed in is never changed.
		/// </summary>
		private IList<Vector3> list;


		/// <summary>
		/// Constructs a path from a list of points.
		/// </summary>
		/// <param name="_list">the list of points in the path.</param>
		public ListPath(IList<Vector3> _list)
		{
			list = _list;
		}


		/// <summary>
		/// The params array is stored as it is, so list has fixed size until AppendPath copies it.
		/// </summary>
		public ListPath(params Vector3[] _vectors)
		{
			list = _vectors;
		}


		/// <summary>
		/// Mutates this path by appending another path onto this one.
		/// If this path ends at the same position that the other path starts at, the starting position of the
		/// other path will be excluded to avoid duplicate points.
		/// </summary>
		/// <param name="_otherPath">the path to append.</param>
		public void AppendPath(IPath _otherPath)
		{
			if (_otherPath.Count > 0)
			{
				// Make sure the list is extendable, since it may be a simple wrap of an array.
				if (!(list is List<Vector3>)) list = new List<Vector3>(list);

				// Only copy points that we do not already have to avoid duplicates.
				int _firstPointFromOtherToUse = 0;
				// An exact Vector3 equality check (approximate within Unity's tolerance); with an
				// empty list this index throws.
				if (list[list.Count - 1] == _otherPath[0]) _firstPointFromOtherToUse = 1;

				// Copy points one by one.
				for (int _pointIndex = _firstPointFromOtherToUse; _pointIndex < _otherPath.Count; ++_pointIndex)
				{
					list.Add(_otherPath[_pointIndex]);
				}
			}
		}


		public Vector3 this[int _index] { get { return list[_index]; } }
		public int Count { get { return list.Count; } }


		public IEnumerator<Vector3> GetEnumerator()
		{
			return list.GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}


		/// <summary>
		/// Simple helper to create a direct path between two points.
		/// </summary>
		public static ListPath CreateDirectPath(Vector3 _start, Vector3 _end)
		{
			// Two points only, with no navmesh checks between them.
			return new ListPath(_start, _end);
		}


		/// <summary>
		/// Creates a new path by joining two paths together into a new instance.
		/// The second path will skip its first point if it is the same position as the first path's end.
		/// The path objects being used as inputs will not be modified.
		/// </summary>
		public static ListPath CreateFromPaths(IPath pathA, IPath pathB)
		{
			List<Vector3> newList = new List<Vector3>(); // Do not use copy constructor with IPaths - enumerator has con/de-struction GC overhead.
			newList.AddRange(pathA);
			// Uses a 0.1 distance tolerance, unlike AppendPath's exact match; throws if either
			// path is empty.
			if (Vector3.Distance(pathB.First(), newList.Last()) < 0.1f)
			{
				newList.AddRange(pathB.Skip(1));
			}
			else
			{
				newList.AddRange(pathB);
			}

			return new ListPath(newList);
		}
	}
}
