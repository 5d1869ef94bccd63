// Stand-in for UnityEngine.AI navigation (Unity engine NavMesh and the NavMeshComponents package): the nav mesh is a
// grid of unit tiles centred on integer x/z, baked from the scene's colliders: a collider whose top is at most
// MaxFloorTop is floor (its tiles are walkable), a taller one that reaches below AgentHeight blocks the tiles and tile
// edges it covers. NavMeshModifierVolumes give tiles their area. Paths are A* over the 8 neighbours (no corner cutting),
// straightened where the straight line stays walkable. Baked by NavMeshSurface.BuildNavMesh, or when first asked.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        /// <summary>A fresh copy on each access, as in Unity.</summary>
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    /// <summary>Collects the scene's colliders (those on layerMask) into the nav mesh when built.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public LayerMask layerMask = ~0;
        public int defaultArea;
        public void BuildNavMesh() => NavMesh.Bake();
        // Its data leaves with it; what remains is baked again when next asked.
        void OnDisable() => NavMesh.RemoveAllNavMeshData();
    }

    /// <summary>Gives the tiles inside its box (center and size, in its transform's space) the area.</summary>
    public class NavMeshModifierVolume : MonoBehaviour
    {
        public Vector3 size = new Vector3(4f, 3f, 4f);
        public Vector3 center = new Vector3(0f, 1f, 0f);
        public int area;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        const float MaxFloorTop = 0.25f, AgentHeight = 2f, MapDistance = 1.01f;
        const int NotWalkable = 1;

        static readonly List<string> areaNames = new List<string> { "Walkable", "Not Walkable", "Jump" };
        /// <summary>Unity's built-in areas; other names take the next free area (up to 31) on first use.</summary>
        public static int GetAreaFromName(string areaName)
        {
            int i = areaNames.IndexOf(areaName);
            if (i < 0 && !string.IsNullOrEmpty(areaName) && areaNames.Count < 32) { areaNames.Add(areaName); i = areaNames.Count - 1; }
            return i;
        }

        class Tile { public float y; public int area; }
        static Dictionary<(int, int), Tile> tiles;
        static readonly Dictionary<(int, int), List<Rect>> blockers = new Dictionary<(int, int), List<Rect>>();

        public static void RemoveAllNavMeshData() { tiles = null; blockers.Clear(); }

        /// <summary>Rebuilds the tiles from the enabled, non-trigger colliders of active objects on the surfaces' layers
        /// (on every layer when the scene has no surface).</summary>
        internal static void Bake()
        {
            tiles = new Dictionary<(int, int), Tile>();
            blockers.Clear();
            int mask = 0, defaultArea = 0;
            NavMeshSurface[] surfaces = Object.FindObjectsOfType<NavMeshSurface>();
            foreach (NavMeshSurface s in surfaces)
                if (s.enabled) { mask |= s.layerMask; defaultArea = s.defaultArea; }
            if (surfaces.Length == 0) mask = ~0;
            List<Bounds> walls = new List<Bounds>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || c.isTrigger || (mask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.max.y <= MaxFloorTop)
                {
                    foreach (var key in TilesIn(b, 0.01f))
                        if (!tiles.TryGetValue(key, out Tile t)) tiles[key] = new Tile { y = b.max.y, area = defaultArea };
                        else t.y = Math.Max(t.y, b.max.y);
                }
                else if (b.min.y < AgentHeight) walls.Add(b);
            }
            foreach (Bounds b in walls)
            {
                Rect r = Rect.MinMaxRect(b.min.x, b.min.z, b.max.x, b.max.z);
                foreach (var key in TilesIn(b, 0.5f))
                {
                    if (!blockers.TryGetValue(key, out var list)) blockers[key] = list = new List<Rect>();
                    list.Add(r);
                    if (r.xMin < key.Item1 && key.Item1 < r.xMax && r.yMin < key.Item2 && key.Item2 < r.yMax) tiles.Remove(key);
                }
            }
            foreach (NavMeshModifierVolume v in Object.FindObjectsOfType<NavMeshModifierVolume>())
            {
                if (!v.enabled) continue;
                Bounds b = new Bounds(v.transform.TransformPoint(v.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(v.transform.TransformPoint(v.center + Vector3.Scale(v.size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                foreach (var key in TilesIn(b, 0f))
                    if (tiles.TryGetValue(key, out Tile t) && t.y >= b.min.y && t.y <= b.max.y) t.area = v.area;
            }
        }

        // Tiles whose centres lie in the box's x/z extent grown by margin.
        static IEnumerable<(int, int)> TilesIn(Bounds b, float margin)
        {
            for (int x = Mathf.CeilToInt(b.min.x - margin); x <= Mathf.FloorToInt(b.max.x + margin); x++)
                for (int z = Mathf.CeilToInt(b.min.z - margin); z <= Mathf.FloorToInt(b.max.z + margin); z++)
                    yield return (x, z);
        }

        static bool Open((int, int) key, int areaMask) => tiles.TryGetValue(key, out Tile t) && t.area != NotWalkable && (areaMask & (1 << t.area)) != 0;

        // Whether the straight segment between two neighbouring tile centres crosses a blocking box.
        static bool Blocked((int x, int z) a, (int x, int z) b)
            => Crosses(new Vector2(a.x, a.z), new Vector2(b.x, b.z), a) || Crosses(new Vector2(a.x, a.z), new Vector2(b.x, b.z), b);

        static bool Crosses(Vector2 p, Vector2 q, (int, int) bucket)
        {
            if (blockers.TryGetValue(bucket, out var list))
                foreach (Rect r in list)
                    if (SegmentCrosses(p, q, r)) return true;
            return false;
        }

        static bool SegmentCrosses(Vector2 p, Vector2 q, Rect r)
        {
            float t0 = 0f, t1 = 1f;
            for (int i = 0; i < 2; i++)
            {
                float d = q[i] - p[i], lo = i == 0 ? r.xMin : r.yMin, hi = i == 0 ? r.xMax : r.yMax;
                if (Math.Abs(d) < 1e-6f) { if (p[i] <= lo || p[i] >= hi) return false; continue; }
                float u = (lo - p[i]) / d, w = (hi - p[i]) / d;
                t0 = Math.Max(t0, Math.Min(u, w)); t1 = Math.Min(t1, Math.Max(u, w));
            }
            return t0 < t1;
        }

        // One step to a neighbour: diagonals need both side tiles open and no blocked edge around the corner.
        static bool CanStep((int x, int z) a, (int x, int z) b, int areaMask)
        {
            if (!Open(b, areaMask)) return false;
            if (a.x == b.x || a.z == b.z) return !Blocked(a, b);
            var c1 = (b.x, a.z); var c2 = (a.x, b.z);
            return Open(c1, areaMask) && Open(c2, areaMask) && !Blocked(a, c1) && !Blocked(c1, b) && !Blocked(a, c2) && !Blocked(c2, b) && !Blocked(a, b);
        }

        // The open tile nearest the point, within MapDistance.
        static bool MapToTile(Vector3 p, int areaMask, out (int x, int z) tile)
        {
            tile = (Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z));
            if (Open(tile, areaMask)) return true;
            float best = float.PositiveInfinity; bool found = false;
            for (int dx = -1; dx <= 1; dx++)
                for (int dz = -1; dz <= 1; dz++)
                {
                    var k = (tile.x + dx, tile.z + dz);
                    float d = new Vector2(k.Item1 - p.x, k.Item2 - p.z).magnitude;
                    if (d <= MapDistance && d < best && Open(k, areaMask)) { best = d; found = true; tile = k; }
                }
            return found;
        }

        /// <summary>PathComplete when the target's tile is reached, else PathPartial to the reachable tile nearest it;
        /// PathInvalid (false) when start or target is not within a tile of the nav mesh.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (tiles == null) Bake();
            path.ClearCorners();
            if (!MapToTile(sourcePosition, areaMask, out var start) || !MapToTile(targetPosition, areaMask, out var end)) return false;

            var cost = new Dictionary<(int, int), float> { [start] = 0f };
            var from = new Dictionary<(int, int), (int, int)>();
            var open = new PriorityQueue<(int x, int z), float>();
            open.Enqueue(start, 0f);
            var best = start;
            float Guess((int x, int z) k) => new Vector2(k.x - end.x, k.z - end.z).magnitude;
            while (open.TryDequeue(out var cur, out float f))
            {
                if (f > cost[cur] + Guess(cur) + 1e-4f) continue;
                if (Guess(cur) < Guess(best)) best = cur;
                if (cur.Equals(end)) break;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        var next = (cur.x + dx, cur.z + dz);
                        if (dx == 0 && dz == 0 || !CanStep(cur, next, areaMask)) continue;
                        float c = cost[cur] + (dx != 0 && dz != 0 ? 1.41421356f : 1f);
                        if (cost.TryGetValue(next, out float old) && old <= c) continue;
                        cost[next] = c; from[next] = cur;
                        open.Enqueue(next, c + Guess(next));
                    }
            }

            var steps = new List<(int x, int z)> { best };
            while (!steps[steps.Count - 1].Equals(start)) steps.Add(from[steps[steps.Count - 1]]);
            steps.Reverse();
            var kept = new List<int> { 0 };
            for (int i = 0, j; i < steps.Count - 1; kept.Add(i = j))
                for (j = steps.Count - 1; j > i + 1 && !StraightWalkable(steps[i], steps[j], areaMask); j--) { }
            if (kept.Count == 1) kept.Add(0);
            var corners = kept.ConvertAll(i => new Vector3(steps[i].x, tiles[steps[i]].y, steps[i].z));
            if (start.Equals((Mathf.RoundToInt(sourcePosition.x), Mathf.RoundToInt(sourcePosition.z)))) corners[0] = new Vector3(sourcePosition.x, corners[0].y, sourcePosition.z);
            if (best.Equals(end) && end.Equals((Mathf.RoundToInt(targetPosition.x), Mathf.RoundToInt(targetPosition.z))))
                corners[corners.Count - 1] = new Vector3(targetPosition.x, corners[corners.Count - 1].y, targetPosition.z);
            path.m_Corners = corners.ToArray();
            path.status = best.Equals(end) ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }

        // Walks the tiles the straight line between two tile centres passes through, checking each step.
        static bool StraightWalkable((int x, int z) a, (int x, int z) b, int areaMask)
        {
            int n = Mathf.CeilToInt(Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.z - a.z)) * 4f);
            var prev = a;
            for (int s = 1; s <= n; s++)
            {
                float t = (float)s / n;
                var k = (Mathf.RoundToInt(a.x + (b.x - a.x) * t), Mathf.RoundToInt(a.z + (b.z - a.z) * t));
                if (k.Equals(prev)) continue;
                if (!CanStep(prev, k, areaMask) || Crosses(new Vector2(a.x, a.z), new Vector2(b.x, b.z), k)) return false;
                prev = k;
            }
            return true;
        }
    }
}
