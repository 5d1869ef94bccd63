using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;
using Object = UnityEngine.Object;

/// <summary>
/// The grid and geometry queries the abilities and AI rest on. Each tile is one unit; what stands
/// on it comes from Lists, and walls, doors, windows, shields, cover and floors are the colliders
/// on the layers named in Layers.
/// </summary>
public static partial class Dev
{
    #region Directions and tile iteration

    public static readonly GridPosition[] cardinalDirections =
    {
        new GridPosition(0, 1), new GridPosition(1, 0), new GridPosition(0, -1), new GridPosition(-1, 0)
    };

    public static readonly GridPosition[] eightDirections =
    {
        new GridPosition(0, 1), new GridPosition(1, 1), new GridPosition(1, 0), new GridPosition(1, -1),
        new GridPosition(0, -1), new GridPosition(-1, -1), new GridPosition(-1, 0), new GridPosition(-1, 1)
    };

    public static List<GridPosition> AdjacentTiles(GridPosition _position) => eightDirections.Select(_dir => _position + _dir).ToList();

    public static List<GridPosition> CardinalAdjacentTiles(GridPosition _position) => cardinalDirections.Select(_dir => _position + _dir).ToList();

    public static void ForEachAdjacentTile(GridPosition _position, Action<GridPosition> _action) => AdjacentTiles(_position).ForEach(_action);

    public static void ForEach4DirectionalAdjacentTile(GridPosition _position, Action<GridPosition> _action) => CardinalAdjacentTiles(_position).ForEach(_action);

    public static int MaxGridCoordDistance(GridPosition _a, GridPosition _b) => GridPosition.MaxAxialDistance(_a, _b);

    public static bool PositionsAreAdjacent(GridPosition _a, GridPosition _b) => MaxGridCoordDistance(_a, _b) == 1;

    public static bool PositionsAreOrthogonallyAdjacent(GridPosition _a, GridPosition _b) => Mathf.Abs(_a.x - _b.x) + Mathf.Abs(_a.z - _b.z) == 1;

    public static bool PositionsAreIn4DirectionalLine(GridPosition _a, GridPosition _b) => _a.x == _b.x || _a.z == _b.z;

    public static bool PositionsAreIn8DirectionalLine(GridPosition _a, GridPosition _b)
    {
        return PositionsAreIn4DirectionalLine(_a, _b) || Mathf.Abs(_a.x - _b.x) == Mathf.Abs(_a.z - _b.z);
    }

    /// <summary>
    /// Every tile of the square within _range on both axes, the centre included, row by row.
    /// </summary>
    public static void ForEachTileInAxisRange(GridPosition _center, int _range, Action<GridPosition> _action)
    {
        for (int dx = -_range; dx <= _range; dx++)
        {
            for (int dz = -_range; dz <= _range; dz++)
            {
                _action(_center + new GridPosition(dx, dz));
            }
        }
    }

    public static void ForEachTileInAxisRange(Vector3 _center, int _range, Action<Vector3> _action)
    {
        ForEachTileInAxisRange(_center.AsGridPosition(), _range, _tile => _action(_tile.AsVector3()));
    }

    /// <summary>
    /// The ring of tiles exactly _range away on the larger axis, optionally only floor tiles or
    /// only those with no wall or door between them and the centre.
    /// </summary>
    public static void ForEachTileAtAxisRange(GridPosition _center, int _range, bool _onlyGround, bool _onlyInSight, Action<GridPosition> _action)
    {
        ForEachTileInAxisRange(_center, _range, _tile =>
        {
            if (MaxGridCoordDistance(_center, _tile) == _range
                && (!_onlyGround || PositionIsOnGround(_tile))
                && (!_onlyInSight || NoWallsOrDoorsBetween(_center, _tile)))
            {
                _action(_tile);
            }
        });
    }

    /// <summary>
    /// Tiles no further than _radius from the centre, the centre included.
    /// </summary>
    public static void ForEachTileInRadius(GridPosition _center, float _radius, Action<GridPosition> _action)
    {
        ForEachTileInAxisRange(_center, Mathf.FloorToInt(_radius), _tile =>
        {
            if (GridPosition.Distance(_center, _tile) <= _radius)
            {
                _action(_tile);
            }
        });
    }

    /// <summary>
    /// A blast reaches the tiles within _range on both axes that no wall or closed door screens
    /// from its centre.
    /// </summary>
    public static bool TileIsInExplosion(GridPosition _center, GridPosition _tile, int _range)
    {
        return MaxGridCoordDistance(_center, _tile) <= _range && NoWallsOrDoorsBetween(_center, _tile);
    }

    public static void ForEachTileInExplosion(GridPosition _center, int _range, Action<GridPosition> _action)
    {
        ForEachTileInExplosionIndexed(_center, _range, (_tile, _index) => _action(_tile));
    }

    /// <summary>
    /// The index is the tile's place in the blast square, row by row, so it tells edge from centre
    /// whatever tiles are screened.
    /// </summary>
    public static void ForEachTileInExplosionIndexed(GridPosition _center, int _range, Action<GridPosition, int> _action)
    {
        int _index = 0;
        ForEachTileInAxisRange(_center, _range, _tile =>
        {
            if (TileIsInExplosion(_center, _tile, _range))
            {
                _action(_tile, _index);
            }
            _index++;
        });
    }

    /// <summary>
    /// The tiles a cone covers: each row ahead of the origin widens by _spreadFraction tiles per
    /// tile of distance; a tile counts when it is floor in the line of fire.
    /// </summary>
    public static List<GridPosition> GetConeOfFire(GridPosition _origin, GridPosition _direction, float _spreadFraction = 0.5f)
    {
        List<GridPosition> _tiles = new List<GridPosition>();
        GridPosition _forward = _direction.Normalized4Dir();
        GridPosition _side = new GridPosition(_forward.z, _forward.x);
        for (int _distance = 1; InLevelBounds(_origin + _distance * _forward); _distance++)
        {
            int _spread = Mathf.FloorToInt(_distance * _spreadFraction);
            for (int _offset = -_spread; _offset <= _spread; _offset++)
            {
                GridPosition _tile = _origin + _distance * _forward + _offset * _side;
                if (PositionIsOnGround(_tile) && NoWallsDoorsOrShieldsBetween(_origin, _tile))
                {
                    _tiles.Add(_tile);
                }
            }
        }
        return _tiles;
    }

    /// <summary>
    /// Inside the level's bounds; with no level loaded, within a hundred tiles of the origin.
    /// </summary>
    static bool InLevelBounds(GridPosition _position)
    {
        if (Managers.Level == null)
        {
            return Mathf.Abs(_position.x) <= 100 && Mathf.Abs(_position.z) <= 100;
        }
        return _position.x >= Managers.Level.XMin && _position.x <= Managers.Level.XMax
            && _position.z >= Managers.Level.ZMin && _position.z <= Managers.Level.ZMax;
    }

    #endregion

    #region What stands where

    static GridPosition PositionOf(TargetableObject _target, bool _usePreview)
    {
        return _usePreview ? _target.PreviewedGridPosition : _target.gridPosition;
    }

    /// <summary>
    /// A living target standing on the tile; with the flag, one previewed to be there (a hovered
    /// move), so only the callers that plan on previews see them.
    /// </summary>
    public static TargetableObject SolidTargetAtPosition(this GridPosition _position, bool findDashWalked = false)
    {
        return SolidTargetsAtPosition(_position, findDashWalked).FirstOrDefault();
    }

    public static TargetableObject SolidTargetAtPosition(Vector3 _position, bool findDashWalked = false) => SolidTargetAtPosition(_position.AsGridPosition(), findDashWalked);

    public static List<TargetableObject> SolidTargetsAtPosition(GridPosition _position, bool _usePreviewOfTargetPosition = false)
    {
        return Lists.Targets.Where(_target => _target != null && _target.Alive() && PositionOf(_target, _usePreviewOfTargetPosition) == _position).ToList();
    }

    public static Person LivingPersonAtPosition(GridPosition _position, IEnumerable<Person> _people = null)
    {
        return (_people ?? Lists.People).FirstOrDefault(_person => _person != null && _person.Alive() && _person.gridPosition == _position);
    }

    public static Person LivingPersonAtPosition(Vector3 _position, IEnumerable<Person> _people = null) => LivingPersonAtPosition(_position.AsGridPosition(), _people);

    public static Wizard WizardAtPosition(GridPosition _position) => LivingPersonAtPosition(_position, Lists.Wizards) as Wizard;

    public static T ListMemberAtPosition<T>(GridPosition _position, IEnumerable<T> _list) where T : Component
    {
        return ListMembersAtPosition(_position, _list).FirstOrDefault();
    }

    public static List<T> ListMembersAtPosition<T>(GridPosition _position, IEnumerable<T> _list) where T : Component
    {
        return _list.Where(_member => _member != null && _member.transform.position.AsGridPosition() == _position).ToList();
    }

    public static Interactible InteractibleAtPosition(GridPosition _position) => ListMemberAtPosition(_position, Lists.Interactibles);

    public static T InteractibleAtPosition<T>(GridPosition _position) where T : Interactible => ListMemberAtPosition(_position, Lists.Interactibles.OfType<T>());

    public static ThrowableCover ThrowableCoverAt(GridPosition _position) => ListMemberAtPosition(_position, Lists.ThrowableCover);

    /// <summary>
    /// Colliders on the cover layer standing on the tile.
    /// </summary>
    public static List<Collider> CoverCollidersAt(Vector3 _position)
    {
        return CollidersStandingAt(_position, Layers.CoverLayer);
    }

    public static bool TheresCoverAt(GridPosition _position) => CoverCollidersAt(_position.AsVector3()).Count > 0;

    /// <summary>
    /// The object giving cover on the tile: its level tile when it is one, else its collider's object.
    /// </summary>
    public static GameObject CoverObjectAt(GridPosition _position)
    {
        Collider _collider = CoverCollidersAt(_position.AsVector3()).FirstOrDefault();
        if (_collider == null)
        {
            return null;
        }
        PlaceholderTile _tile = _collider.GetComponentInParent<PlaceholderTile>();
        return _tile != null ? _tile.gameObject : _collider.gameObject;
    }

    /// <summary>
    /// The topmost floor or wall object standing on the point.
    /// </summary>
    public static GameObject GroundObjectAt(Vector3 _position)
    {
        Collider _ground = CollidersStandingAt(_position, Layers.GroundLayerOnly | Layers.WallLayerOnly).FirstOrDefault();
        return _ground != null ? _ground.gameObject : null;
    }

    /// <summary>
    /// Colliders found by a vertical ray through the tile's centre, from well above the tallest
    /// wall down to just below the floor.
    /// </summary>
    static List<Collider> CollidersStandingAt(Vector3 _position, LayerMask _mask)
    {
        Vector3 _top = new Vector3(_position.x, _position.y + 10f, _position.z);
        return Physics.RaycastAll(_top, Vector3.down, 10.5f, _mask).OrderBy(_hit => _hit.distance).Select(_hit => _hit.collider).ToList();
    }

    #endregion

    #region Floors

    /// <summary>
    /// Floor under the point, within half a tile of its height, and no hole in it.
    /// </summary>
    public static bool PositionIsOnGround(Vector3 _position)
    {
        Vector3 _above = _position + Vector3.up * 0.5f;
        return Physics.Raycast(_above, Vector3.down, 1f, Layers.GroundLayerOnly)
            && !Physics.Raycast(_above, Vector3.down, 1f, Layers.HoleInFloor);
    }

    public static bool PositionIsOnGround(GridPosition _position) => PositionIsOnGround(_position.AsVector3());

    /// <summary>
    /// Floor that no wall, hazard or low cover stands on.
    /// </summary>
    public static bool PositionIsWalkableGround(GridPosition _position)
    {
        return PositionIsOnGround(_position) && CollidersStandingAt(_position.AsVector3(), Layers.UnwalkableLayer).Count == 0;
    }

    /// <summary>
    /// Walkable floor with nobody standing on it.
    /// </summary>
    public static bool PositionIsClearGround(GridPosition _position)
    {
        return PositionIsWalkableGround(_position) && SolidTargetAtPosition(_position, false) == null;
    }

    /// <summary>
    /// The dark floor of the corridors outside the rooms.
    /// </summary>
    public static bool PositionIsCorridorFloor(Vector3 _position)
    {
        return CollidersStandingAt(_position, Layers.DarkGround).Count > 0;
    }

    public static bool PositionIsCorridorFloor(GridPosition _position) => PositionIsCorridorFloor(_position.AsVector3());

    public static bool PositionIsInCorridor(GridPosition _position) => PositionIsCorridorFloor(_position);

    public static bool PositionIsInCorridor(Vector3 _position) => PositionIsCorridorFloor(_position);

    public static bool PositionIsGreenZone(GridPosition _position)
    {
        return CollidersStandingAt(_position.AsVector3(), Layers.GreenZone).Count > 0;
    }

    public static float GroundDistance(Vector3 _a, Vector3 _b) => Vector3.Distance(Flatten(_a), Flatten(_b));

    public static float GroundDistance(GridPosition _a, GridPosition _b) => GridPosition.Distance(_a, _b);

    public static float GroundDistanceFromTile(Vector3 _position, GridPosition _tile) => GroundDistance(_position, _tile.AsVector3());

    #endregion

    #region Line of fire, windows and cover

    /// <summary>
    /// True when no collider on the layers crosses the line between the points, both raised by
    /// _offset.
    /// </summary>
    public static bool NothingBetween(Vector3 _from, Vector3 _to, LayerMask _mask, Vector3 _offset)
    {
        return !Physics.Linecast(_from + _offset, _to + _offset, _mask);
    }

    public static bool NothingBetween(Vector3 _from, Vector3 _to, LayerMask _mask) => NothingBetween(_from, _to, _mask, bulletOffset);

    /// <summary>
    /// The objects of the colliders on the layers that the line crosses, nearest first.
    /// </summary>
    public static List<GameObject> FindObjectsBetween(Vector3 _from, Vector3 _to, Vector3 _offset, LayerMask _mask)
    {
        Vector3 _start = _from + _offset;
        Vector3 _line = _to - _from;
        return Physics.RaycastAll(_start, _line, _line.magnitude, _mask)
            .OrderBy(_hit => _hit.distance).Select(_hit => _hit.collider.gameObject).Distinct().ToList();
    }

    public static bool NoWallsBetween(Vector3 _from, Vector3 _to) => NothingBetween(_from, _to, Layers.WallLayerOnly);

    public static bool NoWallsBetween(GridPosition _from, GridPosition _to) => NoWallsBetween(_from.AsVector3(), _to.AsVector3());

    public static bool NoWallsOrDoorsBetween(Vector3 _from, Vector3 _to) => NothingBetween(_from, _to, Layers.WallsAndDoors);

    public static bool NoWallsOrDoorsBetween(GridPosition _from, GridPosition _to) => NoWallsOrDoorsBetween(_from.AsVector3(), _to.AsVector3());

    public static bool NoWallsDoorsOrShieldsBetween(GridPosition _from, GridPosition _to)
    {
        return NothingBetween(_from.AsVector3(), _to.AsVector3(), Layers.WallsDoorsAndShields);
    }

    /// <summary>
    /// Windows whose glass the line between the points crosses, low enough to meet short windows.
    /// </summary>
    public static List<Window> FindWindowsBetween(Vector3 _from, Vector3 _to)
    {
        return FindObjectsBetween(_from, _to, lowCoverOffset, Layers.WindowLayer)
            .Select(_object => _object.GetComponentInParent<Window>()).Where(_window => _window != null).Distinct().ToList();
    }

    public static List<Window> FindWindowsBetween(GridPosition _from, GridPosition _to) => FindWindowsBetween(_from.AsVector3(), _to.AsVector3());

    public static void BreakWindowsBetweenGroundPositions(Vector3 _from, Vector3 _to)
    {
        foreach (Window _window in FindWindowsBetween(_from, _to))
        {
            if (!_window.broken)
            {
                _window.BreakFrom(_from);
            }
        }
    }

    public static void BreakWindowsBetweenGroundPositions(GridPosition _from, GridPosition _to) => BreakWindowsBetweenGroundPositions(_from.AsVector3(), _to.AsVector3());

    public static bool InteriorWindowBetween(GridPosition _from, GridPosition _to) => FindWindowsBetween(_from, _to).Any(_window => _window.interior);

    /// <summary>
    /// Interior windows on an edge of the tile, seen from either side.
    /// </summary>
    public static IEnumerable<Window> FindInteriorWindowsAtPosition(GridPosition _position)
    {
        return Lists.Windows.Where(_window => _window.interior && (_window.gridPosition == _position || _window.otherSide == _position));
    }

    /// <summary>
    /// Cover on the side _direction of the position shields it from a shooter on that side of it.
    /// </summary>
    public static bool CoverInDirectionProtectsPositionFrom(GridPosition _direction, GridPosition _position, GridPosition _shooterPosition)
    {
        GridPosition _toShooter = _shooterPosition - _position;
        return _direction.x * _toShooter.x + _direction.z * _toShooter.z > 0;
    }

    /// <summary>
    /// The position has cover beside it (low cover it can reach, or an interior window) on a side
    /// facing the shooter.
    /// </summary>
    public static bool PositionIsInCoverFrom(GridPosition _position, GridPosition _shooterPosition)
    {
        foreach (GridPosition _direction in cardinalDirections)
        {
            GridPosition _side = _position + _direction;
            bool _coverThere = (TheresCoverAt(_side) && NoWallsOrDoorsBetween(_position, _side)) || InteriorWindowBetween(_position, _side);
            if (_coverThere && CoverInDirectionProtectsPositionFrom(_direction, _position, _shooterPosition))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A person crouched in cover (Take Cover) whose position is in cover from the shooter.
    /// </summary>
    public static bool TargetIsInCoverFrom(TargetableObject _target, GridPosition _shooterPosition, bool _usePreviewOfTargetPosition = true)
    {
        Person _person = _target as Person;
        return _person != null && _person.physicalState == _person.coverString
            && PositionIsInCoverFrom(PositionOf(_target, _usePreviewOfTargetPosition), _shooterPosition);
    }

    /// <summary>
    /// The first living target, other than the shooter, on the tiles a shot from _from through
    /// _towards passes, until a wall, door or shield stops it or it leaves the level.
    /// </summary>
    public static TargetableObject GetFirstUnitHitInDirection(GridPosition _from, GridPosition _towards, TargetableObject _shooter, bool _usePreviewOfTargetPosition = true)
    {
        if (_towards == _from)
        {
            return null;
        }
        Vector3 _step = (_towards - _from).AsVector3().normalized * 0.25f;
        GridPosition _previous = _from;
        for (Vector3 _point = _from.AsVector3() + _step; ; _point += _step)
        {
            GridPosition _tile = _point.AsGridPosition();
            if (_tile == _previous)
            {
                continue;
            }
            if (!InLevelBounds(_tile) || !NoWallsDoorsOrShieldsBetween(_previous, _tile))
            {
                return null;
            }
            TargetableObject _hit = SolidTargetsAtPosition(_tile, _usePreviewOfTargetPosition).FirstOrDefault(_target => _target != _shooter);
            if (_hit != null)
            {
                return _hit;
            }
            _previous = _tile;
        }
    }

    /// <summary>
    /// Someone else stands in the line of fire before the victim.
    /// </summary>
    public static bool ShotBlockedByOtherUnit(GridPosition _from, TargetableObject _victim, TargetableObject _shooter, bool _usePreviewOfTargetPosition = true)
    {
        GridPosition _victimPosition = PositionOf(_victim, _usePreviewOfTargetPosition);
        TargetableObject _first = GetFirstUnitHitInDirection(_from, _victimPosition, _shooter, _usePreviewOfTargetPosition);
        return _first != null && _first != _victim
            && GridPosition.Distance(_from, PositionOf(_first, _usePreviewOfTargetPosition)) < GridPosition.Distance(_from, _victimPosition);
    }

    /// <summary>
    /// A shot from _from reaches the victim: no wall, door or shield in the way, nobody else
    /// first, and, unless cover is ignored, the victim not crouched in cover facing the shot.
    /// </summary>
    public static bool ShooterCanHitVictimFrom(TargetableObject _shooter, TargetableObject _victim, GridPosition _from, bool _ignoreCover = false, bool _usePreviewOfTargetPosition = true)
    {
        GridPosition _victimPosition = PositionOf(_victim, _usePreviewOfTargetPosition);
        return NoWallsDoorsOrShieldsBetween(_from, _victimPosition)
            && !ShotBlockedByOtherUnit(_from, _victim, _shooter, _usePreviewOfTargetPosition)
            && (_ignoreCover || !TargetIsInCoverFrom(_victim, _from, _usePreviewOfTargetPosition));
    }

    /// <summary>
    /// Melee reaches a neighbouring tile, diagonals included, through no wall or closed door.
    /// </summary>
    public static bool CanMeleeFromAndTo(GridPosition _from, GridPosition _to)
    {
        return PositionsAreAdjacent(_from, _to) && NoWallsOrDoorsBetween(_from, _to);
    }

    #endregion

    #region Paths

    static readonly PathCache pathCache = new PathCache();
    static int pathCacheFrame = -1;

    /// <summary>
    /// Cached paths last one frame, or until the level changes shape.
    /// </summary>
    static PathCache CurrentPathCache
    {
        get
        {
            if (pathCacheFrame != Time.frameCount)
            {
                pathCache.Clear();
                pathCacheFrame = Time.frameCount;
            }
            return pathCache;
        }
    }

    /// <summary>
    /// Called whenever doors, cover or floors change: the scene's nav mesh surfaces are built
    /// again (with none, the old data is dropped and rebuilt from the colliders when next asked)
    /// and cached paths are dropped. With _navMeshTimeout, callers accept that the rebuild may
    /// finish later.
    /// </summary>
    public static void RebuildNavMesh(bool _navMeshTimeout = false)
    {
        NavMeshSurface[] _surfaces = Object.FindObjectsOfType<NavMeshSurface>();
        if (_surfaces.Length == 0)
        {
            NavMesh.RemoveAllNavMeshData();
        }
        foreach (NavMeshSurface _surface in _surfaces)
        {
            _surface.BuildNavMesh();
        }
        pathCache.Clear();
    }

    /// <summary>
    /// Danger areas are avoided unless ignored. With _noPathIfEndpointMoved, a path that does not
    /// end on the requested tile counts as none (null).
    /// </summary>
    public static NavMeshPath FindPathInternal(Vector3 _start, Vector3 _end, bool _ignoreDanger, bool _ignoreEnemyDanger, bool _noPathIfEndpointMoved)
    {
        int _areaMask = NavMesh.AllAreas;
        if (!_ignoreDanger)
        {
            _areaMask &= ~(1 << NavMesh.GetAreaFromName("Danger"));
        }
        if (!_ignoreEnemyDanger)
        {
            _areaMask &= ~(1 << NavMesh.GetAreaFromName("Enemy Danger"));
        }
        NavMeshPath _path = new NavMeshPath();
        NavMesh.CalculatePath(_start, _end, _areaMask, _path);
        if (_noPathIfEndpointMoved && (_path.corners.Length == 0 || _path.corners[_path.corners.Length - 1].AsGridPosition() != _end.AsGridPosition()))
        {
            return null;
        }
        return _path;
    }

    public static NavMeshPath FindPathFromAndTo(Vector3 _start, Vector3 _end, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true, bool _noPathIfEndpointMoved = false)
    {
        return FindPathInternal(_start, _end, _ignoreDanger, _ignoreEnemyDanger, _noPathIfEndpointMoved);
    }

    /// <summary>
    /// The path's length over the ground.
    /// </summary>
    public static float Length(this NavMeshPath _path)
    {
        float _length = 0f;
        Vector3[] _corners = _path.corners;
        for (int i = 1; i < _corners.Length; i++)
        {
            _length += GroundDistance(_corners[i - 1], _corners[i]);
        }
        return _length;
    }

    static bool IsComplete(NavMeshPath _path) => _path != null && _path.status == NavMeshPathStatus.PathComplete;

    /// <summary>
    /// Length of the walk between the tiles, or float.MaxValue when there is no way.
    /// </summary>
    public static float FindNavDistanceFromAndTo(GridPosition _from, GridPosition _to, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true, bool _noPathIfEndpointMoved = false)
    {
        if (_from == _to)
        {
            return 0f;
        }
        NavMeshPath _path = CurrentPathCache.GetPath(_from, _to, _ignoreDanger, _ignoreEnemyDanger, _noPathIfEndpointMoved);
        return IsComplete(_path) ? _path.Length() : float.MaxValue;
    }

    public static bool IsNavPathFromAndTo(Vector3 _from, Vector3 _to, out float _distance, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true, bool _noPathIfEndpointMoved = false)
    {
        NavMeshPath _path = FindPathInternal(_from, _to, _ignoreDanger, _ignoreEnemyDanger, _noPathIfEndpointMoved);
        _distance = IsComplete(_path) ? _path.Length() : float.MaxValue;
        return IsComplete(_path);
    }

    public static bool IsNavPathFromAndTo(Vector3 _from, Vector3 _to) => IsNavPathFromAndTo(_from, _to, out float _);

    public static bool IsNavPathFromAndTo(GridPosition _from, GridPosition _to) => IsNavPathFromAndTo(_from.AsVector3(), _to.AsVector3());

    /// <summary>
    /// The point _distance along the path, or its end when the path is shorter.
    /// </summary>
    public static Vector3 GetPositionOnPath(NavMeshPath _path, float _distance)
    {
        Vector3[] _corners = _path.corners;
        for (int i = 1; i < _corners.Length; i++)
        {
            float _segment = GroundDistance(_corners[i - 1], _corners[i]);
            if (_distance <= _segment)
            {
                return Vector3.MoveTowards(_corners[i - 1], _corners[i], _distance);
            }
            _distance -= _segment;
        }
        return _corners.Length > 0 ? _corners[_corners.Length - 1] : nullVector;
    }

    /// <summary>
    /// The tiles the path passes, in order, that pass the filter.
    /// </summary>
    public static List<GridPosition> PositionsAlongPath(NavMeshPath _path, Func<GridPosition, bool> _filter)
    {
        List<GridPosition> _tiles = new List<GridPosition>();
        float _length = _path.Length();
        for (float _distance = 0f; _distance <= _length + 0.125f; _distance += 0.25f)
        {
            GridPosition _tile = GetPositionOnPath(_path, _distance).AsGridPosition();
            if (!_tiles.Contains(_tile))
            {
                _tiles.Add(_tile);
            }
        }
        return _tiles.Where(_filter).ToList();
    }

    #endregion
}
