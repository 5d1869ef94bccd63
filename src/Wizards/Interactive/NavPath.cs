using UnityEngine;
using UnityEngine.AI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wizards.Interactive;

namespace Wizards.Interactive
{
	/// <summary>
	/// Wrapper for NavMeshPath so that we can create NavPath objects without extra GC overhead of IEnumerable.
	/// </summary>
	public class NavPath : IPath
	{
		private readonly NavMeshPath path;


		private NavPath(NavMeshPath _path)
		{
			path = _path;
		}


		public static NavPath FromNavMeshPath(NavMeshPath _navPath)
		{
			// Only complete paths are wrapped; partial or invalid NavMeshPath results give null,
			// so callers must check for it.
			if (_navPath != null && _navPath.status == NavMeshPathStatus.PathComplete)
			{
				return new NavPath(_navPath);
			}

			Dev.LogWarning("NavMesh", "Cannot create NavPath from NavMeshPath, status is: ", _navPath != null ? (object)_navPath.status : null);
			return null;
		}


		/// <summary>
		/// Access points in this path by index.
		/// </summary>
		public Vector3 this[int _index] { get { return path.corners[_index]; } }


		/// <summary>
		/// The number of points in this path.
		/// </summary>
		public int Count { get { return path.corners.Length; } }


		/// <summary>
		/// Iterate over all the path's points.
		/// </summary>
		public IEnumerator<Vector3> GetEnumerator()
		{
			// NavMeshPath.corners builds a fresh array on each access, so indexing and Count each
			// pay for a copy.
			return path.corners.OfType<Vector3>().GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return path.corners.GetEnumerator();
		}
	}
}
