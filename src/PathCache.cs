/*
 * Caches NavMesh paths keyed by start, end and three search flags, so a repeated query with the
 * same arguments returns the stored NavMeshPath without searching again. Entries are only removed
 * by Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using static Dev;

public class PathCache
{
    /// <summary>
    /// Two keys are equal only when both positions and all three flags match, so the same route
    /// with different danger settings is stored separately.
    /// </summary>
    public struct PathKey : IEquatable<PathKey>
    {
        public readonly GridPosition start;
        public readonly GridPosition end;
        public readonly bool ignoreDanger;
        public readonly bool ignoreEnemyDanger;
        public readonly bool noPathIfEndpointMoved;

        public PathKey(GridPosition _start, GridPosition _end, bool _ignoreDanger, bool _ignoreEnemyDanger, bool _noPathIfEndpointMoved)
        {
            start = _start;
            end = _end;
            ignoreDanger = _ignoreDanger;
            ignoreEnemyDanger = _ignoreEnemyDanger;
            noPathIfEndpointMoved = _noPathIfEndpointMoved;
        }

        public override bool Equals(object obj)
        {
            return obj is PathKey && Equals((PathKey)obj);
        }
		
        public bool Equals(PathKey other) {
			return EqualityComparer<GridPosition>.Default.Equals(start, other.start) &&
				   EqualityComparer<GridPosition>.Default.Equals(end, other.end) &&
				   ignoreDanger == other.ignoreDanger &&
				   ignoreEnemyDanger == other.ignoreEnemyDanger &&
				   noPathIfEndpointMoved == other.noPathIfEndpointMoved;
		}
		
		
        public override int GetHashCode() {
            {
                // Folds in each field by multiplying the running value by -1521134295 and adding
                // that field's hash, so the order of fields affects the result.
                return ((
                        ((unchecked(843786457 * -1521134295 + start.GetHashCode()))
                        * -1521134295 + end.GetHashCode())
                        * -1521134295 + ignoreDanger.GetHashCode())
                        * -1521134295 + ignoreEnemyDanger.GetHashCode())
                        * -1521134295 + noPathIfEndpointMoved.GetHashCode();
			}
        }

        public override string ToString()
        {
            // Flags are appended only when they are set.
            return $"{start} -> {end}"
                + ((ignoreDanger) ? " ignore danger" : "")
				+ ((ignoreEnemyDanger) ? " ignore enemy danger" : "")
                + ((noPathIfEndpointMoved) ? " no path if endpoints moved" : "");
        }
    }

    private Dictionary<PathKey, NavMeshPath> pathMap = new Dictionary<PathKey, NavMeshPath>();

    public NavMeshPath GetPath(GridPosition _start, GridPosition _end, bool _ignoreDanger, bool _ignoreEnemyDanger, bool _noPathIfEndpointMoved)
    {
        PathKey key = new PathKey(_start, _end, _ignoreDanger, _ignoreEnemyDanger, _noPathIfEndpointMoved);

        // A stored result is returned on every later call with an equal key, so callers share the
        // same NavMeshPath instance.
        if (pathMap.ContainsKey(key))
        {
            return pathMap[key];
        }
        else 
        {
            // Grid positions are converted to world vectors only on a cache miss.
            NavMeshPath path = FindPathInternal(_start.AsVector3(), _end.AsVector3(), _ignoreDanger, _ignoreEnemyDanger, _noPathIfEndpointMoved);
            pathMap.Add(key, path);
            return path;
        }
    }

    public void Clear()
    {
        // Removes every cached path, so the next GetPath calls search again.
        pathMap.Clear();
    }

}
