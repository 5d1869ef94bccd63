/*
 * Draws per-frame markers on the grid: tile sprites, count text, world-space UI icons, lines and
 * knockback hit previews, each drawn from its own ActivePoolableList under one container object.
 * Callers place markers through the Place methods. The first placement of a frame, or LateUpdate
 * if nothing was placed, runs HandleNewFrame. That step compares the dangerous-position sets and
 * rebuilds the nav mesh when they differ, then calls SwapActive on every list and empties the
 * per-cell info lists; LateUpdate follows with PoolStaleObjects on every list. Tile-type settings
 * come from tileConfigs, keyed by type in Awake, and infoMap records the markers placed at each
 * grid cell so ShowTileSpriteInfo can list their titles in the info panel.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Wizards.UI;

namespace Wizards.TileSprite
{
    /// <summary>
    /// Tile, count and UI placements return null outside game mode, except for LevelEditorWarning
    /// tiles; lines and knockback hits return null only in the level editor.
    /// </summary>
    public class TileSpriteManager : MonoBehaviour
    {
        [Header("Prefabs")]
        public TileSprite        tilePrefab;
        public TileSprite        verticalPrefab;
        public TileSprite        vertical2Prefab;
        public TileSprite        vertical3Prefab;
        public TileSprite        vertical4Prefab;
        public TileText          verticalTextPrefab;
        public TileText          verticalTextSpritePrefab;
        public WorldUISprite     uiSpritePrefab;
        public LineSprite        linePrefab;
        public KnockbackHitPreview  knockbackHitPrefab;
        [Header("Config")]
        public TileSpriteConfig[] tileConfigs;
        [Header("Area Sprites")]
        public Sprite areaA;
        public Sprite areaB;
        public Sprite areaC;
        public Sprite areaD;
        public Sprite areaE;
        public Sprite areaF;
        [Header("Transitions")]
        public AnimationCurve wizardSelectScaleCurve;
        public float wizardSelectTime;

        /// <summary>
        /// Filled once in Awake; for a type listed twice, the first entry wins and the later one is
        /// only logged.
        /// </summary>
        Dictionary<TileSpriteType, TileSpriteConfig> configMap;

        ActivePoolableList<TileSprite> activeTiles;
        /// <summary>
        /// One list per vertical prefab, in order: vertical configs always draw from index 0, and
        /// PlaceTileCount uses index count - 1 for counts 1 to 4.
        /// </summary>
        ActivePoolableList<TileSprite>[] activeVerticalTiles;

        ActivePoolableList<TileText> activeText;
        ActivePoolableList<TileText> activeTextSprite;

        ActivePoolableList<WorldUISprite> activeUISprites;

        ActivePoolableList<LineSprite> activeLines;

        ActivePoolableList<KnockbackHitPreview> activeHits;

        // Set of positions that contain dangerous tiles.
        HashSet<GridPosition> dangerousPositions;
        /// <summary>
        /// The dangerous set from the last comparison; HandleDangerousPositions swaps the two set
        /// references rather than copying cells.
        /// </summary>
        HashSet<GridPosition> prevDangerousPositions;

        /// <summary>
        /// Time.frameCount of the last HandleNewFrame run; starting at -1 makes the first call
        /// always run it.
        /// </summary>
        int lastFrame;

        /// <summary>
        /// Markers placed per grid cell since the last new-frame step; the lists are emptied, not
        /// removed, so cells used earlier keep their keys with empty lists.
        /// </summary>
        Dictionary<GridPosition, List<TileInfo>> infoMap;

        public static readonly Vector3 DefaultVerticalOffset = new Vector3(0f, 2f, 0.5f);

        void Awake()
        {
            // All pooled instances are parented under this scene-root object.
            Transform container = new GameObject("TileSprite Container").transform;

            lastFrame = -1;
            configMap = new Dictionary<TileSpriteType, TileSpriteConfig>();

            activeTiles = new ActivePoolableList<TileSprite>(tilePrefab, container);
            activeVerticalTiles = new ActivePoolableList<TileSprite>[]
            {
                new ActivePoolableList<TileSprite>(verticalPrefab, container),
                new ActivePoolableList<TileSprite>(vertical2Prefab, container),
                new ActivePoolableList<TileSprite>(vertical3Prefab, container),
                new ActivePoolableList<TileSprite>(vertical4Prefab, container)
            };

            activeText = new ActivePoolableList<TileText>(verticalTextPrefab, container);
            activeTextSprite = new ActivePoolableList<TileText>(verticalTextSpritePrefab, container);

            activeUISprites = new ActivePoolableList<WorldUISprite>(uiSpritePrefab, container);

            activeLines = new ActivePoolableList<LineSprite>(linePrefab, container);

            activeHits = new ActivePoolableList<KnockbackHitPreview>(knockbackHitPrefab, container);

            dangerousPositions = new HashSet<GridPosition>();
            prevDangerousPositions = new HashSet<GridPosition>();

            foreach(TileSpriteConfig cfg in tileConfigs)
            {
                if(configMap.ContainsKey(cfg.type))
                {
                    Debug.LogErrorFormat("Found duplicate SpriteType TileSpriteManager.tilePrefabs: {0}", cfg.type);
                    continue;
                }

                configMap.Add(cfg.type, cfg);
            }

            infoMap = new Dictionary<GridPosition, List<TileInfo>>();
        }

        /// <summary>
        /// HandleNewFrame here covers frames in which nothing was placed, so the swap still happens
        /// before pooling.
        /// </summary>
        void LateUpdate()
        {
            HandleNewFrame();
            PoolStaleTileSprites();
        }

        /// <summary>
        /// Uses the Dictionary indexer, so a type missing from tileConfigs throws
        /// KeyNotFoundException here instead of being logged as single placements are. Each cell's
        /// sprite depends only on which of its cardinal neighbors are also in _positions; in a 1x3
        /// row the two ends get areaD and the middle gets areaB.
        /// </summary>
        public void PlaceTileSpriteArea(TileSpriteType _spriteType, HashSet<GridPosition> _positions, string _infoTitle = null, string _infoDescription = null)
        {
            // Invisible types skip the shape analysis and place plain tiles with the config's own
            // sprite and no facing.
            if(configMap[_spriteType].invisible)
            {
                foreach(GridPosition position in _positions)
                {
                    PlaceTileSprite(_spriteType, position, _infoTitle, _infoDescription);
                }
                return;
            }

            foreach(GridPosition position in _positions)
            {
                // Count neighbors
                int neighborCount = 0;
                foreach(GridPosition neighbor in Dev.cardinalDirections.Select(_neighbor => _neighbor + position))
                {
                    if(_positions.Contains(neighbor))
                    {
                        neighborCount++;
                    }
                }

                if(neighborCount == 0)
                {
                    // Single tile range
                    PlaceTileSpriteOverride(_spriteType, position, GridPosition.NullGridPosition, _infoTitle, _infoDescription, areaE);
                }
                else if(neighborCount == 1)
                {
                    PlaceOneNeighborTileSprite(_spriteType, _positions, position, _infoTitle, _infoDescription);
                }
                else if(neighborCount == 2)
                {
                    PlaceTwoNeighborTileSprite(_spriteType, _positions, position, _infoTitle, _infoDescription);
                }
                else if(neighborCount == 3)
                {
                    PlaceThreeNeighborTileSprite(_spriteType, _positions, position, _infoTitle, _infoDescription);
                }
                else if(neighborCount == 4)
                {
                    PlaceTileSpriteOverride(_spriteType, position, GridPosition.NullGridPosition, _infoTitle, _infoDescription, areaF);
                }
                else
                {
                    Dev.LogError("TileSprite", "TileSprite has unexpected number of neighbors:", neighborCount);
                }
            }
        }

        /// <summary>
        /// Tests (0,-1) turned by 0, 90, 180 and 270 degrees and stops at the first angle whose
        /// cell is in the set; the facing cell uses (0,1) turned by that same angle, the reverse of
        /// the tested offset.
        /// </summary>
        void PlaceOneNeighborTileSprite(TileSpriteType _spriteType, HashSet<GridPosition> _positions, GridPosition _position, string _infoTitle = null, string _infoDescription = null)
        {
            GridPosition direction = new GridPosition(0, -1);
            for(int angle = 0; angle < 360; angle += 90)
            {
                if(_positions.Contains(_position + direction.Rotate(angle)))
                {
                    PlaceTileSpriteOverride(_spriteType, _position, FacingPositionFromAngle(_position, angle), _infoTitle, _infoDescription, areaD);
                    return;
                }
            }

            // Fallback. Should not be called.
            Dev.LogError("TileSprite", "PlaceOneNeighborTileSprite found no angle with a neighbor");
        }

        /// <summary>
        /// Each angle first tests for a straight run, forward and backward both present, giving
        /// areaB, then for a corner, forward and left, giving areaC; the first angle to match sets
        /// the facing. Neighbors at (1,0) and (-1,0) pass the straight test at angle 0.
        /// </summary>
        void PlaceTwoNeighborTileSprite(TileSpriteType _spriteType, HashSet<GridPosition> _positions, GridPosition _position, string _infoTitle = null, string _infoDescription = null)
        {
            // Base direction is straight ahead:
            GridPosition dirForward = new GridPosition(1, 0);
            GridPosition dirBackward = new GridPosition(-1, 0);
            GridPosition dirLeft = new GridPosition(0, -1);
            for(int angle = 0; angle < 360; angle += 90)
            {
                if(_positions.Contains(_position + dirForward.Rotate(angle)) && _positions.Contains(_position + dirBackward.Rotate(angle)))
                {
                    PlaceTileSpriteOverride(_spriteType, _position, FacingPositionFromAngle(_position, angle), _infoTitle, _infoDescription, areaB);
                    return;
                }
                else if(_positions.Contains(_position + dirForward.Rotate(angle)) && _positions.Contains(_position + dirLeft.Rotate(angle)))
                {
                    PlaceTileSpriteOverride(_spriteType, _position, FacingPositionFromAngle(_position, angle), _infoTitle, _infoDescription, areaC);
                    return;
                }
            }

            // Fallback. Should not be called.
            Dev.LogError("TileSprite", "PlaceTwoNeighborTileSprite found no angle with a neighbor");
        }

        /// <summary>
        /// Searches for the one cardinal cell missing from the set; since the facing uses the same
        /// (0,1) offset turned by the same angle, the areaA sprite faces exactly that gap cell.
        /// </summary>
        void PlaceThreeNeighborTileSprite(TileSpriteType _spriteType, HashSet<GridPosition> _positions, GridPosition _position, string _infoTitle = null, string _infoDescription = null)
        {
            GridPosition direction = new GridPosition(0, 1);
            for(int angle = 0; angle < 360; angle += 90)
            {
                if(!_positions.Contains(_position + direction.Rotate(angle)))
                {
                    PlaceTileSpriteOverride(_spriteType, _position, FacingPositionFromAngle(_position, angle), _infoTitle, _infoDescription, areaA);
                    return;
                }
            }

            // Fallback. Should not be called.
            Dev.LogError("TileSprite", "PlaceThreeNeighborTileSprite found no angle with a neighbor");
        }

        /// <summary>
        /// Returns the cell one step along (0,1) turned by _angle; with angle 0 that is _position
        /// plus (0,1).
        /// </summary>
        GridPosition FacingPositionFromAngle(GridPosition _position, float _angle)
        {
            GridPosition direction = new GridPosition(0, 1);
            return _position + direction.Rotate(_angle);
        }

        /// <summary>
        /// Fade-only overload with no facing, info text or sprite choice, so the config's default
        /// title and description apply.
        /// </summary>
        public TileSprite PlaceTileSprite(TileSpriteType _spriteType, GridPosition _position, float _fadeIn)
        {
            return PlaceTileSpriteInternal(_spriteType, _position, GridPosition.NullGridPosition, null, null, -1, null, _fadeIn);
        }

        public TileSprite PlaceTileSprite(TileSpriteType _spriteType, GridPosition _position, string _infoTitle = null, string _infoDescription = null, float _fadeIn = 1.0f)
        {
            return PlaceTileSpriteInternal(_spriteType, _position, GridPosition.NullGridPosition, _infoTitle, _infoDescription, -1, null, _fadeIn);
        }

        public TileSprite PlaceTileSprite(TileSpriteType _spriteType, GridPosition _position, GridPosition _facingPosition, string _infoTitle = null, string _infoDescription = null, int _spriteIndex = -1, float _fadeIn = 1.0f)
        {
            return PlaceTileSpriteInternal(_spriteType, _position, _facingPosition, _infoTitle, _infoDescription, _spriteIndex, null, _fadeIn);
        }

        /// <summary>
        /// World-space overload; positions pass through unchanged instead of being converted from
        /// grid cells.
        /// </summary>
        public TileSprite PlaceTileSprite(TileSpriteType _spriteType, Vector3 _position, Vector3 _facingPosition, string _infoTitle = null, string _infoDescription = null, int _spriteIndex = -1, float _fadeIn = 1.0f)
        {
            return PlaceTileSpriteInternal(_spriteType, _position, _facingPosition, _infoTitle, _infoDescription, _spriteIndex, null, _fadeIn);
        }

        /// <summary>
        /// Used by the area placement to force one of the area sprites; the index is -1 so the
        /// override branch is taken.
        /// </summary>
        TileSprite PlaceTileSpriteOverride(TileSpriteType _spriteType, GridPosition _position, GridPosition _facingPosition, string _infoTitle = null, string _infoDescription = null, Sprite _spriteOverride = null)
        {
            return PlaceTileSpriteInternal(_spriteType, _position, _facingPosition, _infoTitle, _infoDescription, -1, _spriteOverride);
        }

        TileSprite PlaceTileSpriteInternal(TileSpriteType _spriteType, GridPosition _position, GridPosition _facingPosition, string _infoTitle = null, string _infoDescription = null, int _spriteIndex = -1, Sprite _spriteOverride = null, float _fadeIn = 1.0f)
        {
            return PlaceTileSpriteInternal(_spriteType, _position.AsVector3(), _facingPosition.AsVector3(), _infoTitle, _infoDescription, _spriteIndex, _spriteOverride, _fadeIn);
        }

        TileSprite PlaceTileSpriteInternal(TileSpriteType _spriteType, Vector3 _position, Vector3 _facingPosition, string _infoTitle = null, string _infoDescription = null, int _spriteIndex = -1, Sprite _spriteOverride = null, float _fadeIn = 1.0f)
        {
            // Outside game mode only level-editor warnings are drawn; everything else returns null
            // without touching the pools.
            if(!Mode.Game() && _spriteType != TileSpriteType.LevelEditorWarning)
                return null;

            // Must run before anything is recorded: the new-frame step empties the infoMap lists
            // and consumes dangerousPositions, so a sprite added first would drop out of the map
            // and its danger would count toward the previous frame.
            HandleNewFrame();

            TileSprite newSprite = null;

            if(configMap.ContainsKey(_spriteType))
            {
                var config = configMap[_spriteType];

                // Title and description are replaced together: a caller passing "Fire" and null
                // gets both values from the config.
                if(string.IsNullOrEmpty(_infoTitle) || string.IsNullOrEmpty(_infoDescription))
                {
                    _infoTitle = config.infoTitle;
                    _infoDescription = config.infoDescription;
                }

                // Vertical configs always use the first vertical prefab; the other three are
                // reached only through PlaceTileCount.
                if(config.vertical)
                {
                    newSprite = activeVerticalTiles[0].GetInstance();
                }
                else
                {
                    newSprite = activeTiles.GetInstance();
                }

                // A sprite index takes precedence; otherwise the override is passed on as given,
                // which is null when the caller supplied none.
                if(_spriteIndex >= 0)
                {
                    Dev.Log("Tilesprite", "Using sprite index:", _spriteIndex);
                    newSprite.Configure(config, _spriteIndex, _fadeIn);
                }
                else
                {
                    Dev.Log("Tilesprite", "Using sprite override:" + (_spriteOverride == null ? "null" : _spriteOverride.name));
                    newSprite.Configure(config, _spriteOverride, _fadeIn);
                }

                // Blends from config.fadeScale toward 1 by the curve's value at _fadeIn; with
                // fadeScale 0.5 and a curve value of 0.5 the scale is 0.75. Configs with fadeScale
                // exactly 1 skip the curve.
                float fadeScale = 1.0f;
                if(config.fadeScale != 1.0f)
                {
                    fadeScale = Mathf.Lerp(config.fadeScale, 1.0f, wizardSelectScaleCurve.Evaluate(_fadeIn));
                }

                newSprite.EnableObject();
                newSprite.ShowTile(_position, _facingPosition, _infoTitle, _infoDescription, fadeScale);

                // Added after ShowTile because the map key is read from the transform position,
                // which ShowTile sets.
                AddSpriteToMap(newSprite);

                // The recorded cell feeds the next comparison in HandleDangerousPositions, which
                // rebuilds the nav mesh when the set has changed.
                if(config.dangerousToMoveThrough)
                {
                    dangerousPositions.Add(_position.AsGridPosition());
                }
            }
            else
            {
                // A missing type is logged and null is returned, so callers get null back.
                Debug.LogErrorFormat("No prefab of type {0} found in TileSpriteManager.tilePrefabs", _spriteType);
            }

            return newSprite;
        }

        /// <summary>
        /// With textAndSprite, counts 1 to 4 pick the matching vertical prefab, and any other
        /// count, such as 0 or 5, falls back to the text-and-sprite prefab showing the number;
        /// without textAndSprite the plain text prefab always shows it. Unlike
        /// PlaceTileSpriteInternal, this applies no fadeScale and records no dangerous position.
        /// </summary>
        public TileInfo PlaceTileCount(TileSpriteType _spriteType, int _count, Vector3 _position, Vector3 _facingPosition, string _infoTitle = null, string _infoDescription = null, float _fadeIn = 1.0f)
        {
            if(!Mode.Game() && _spriteType != TileSpriteType.LevelEditorWarning)
                return null;

            HandleNewFrame();

            TileInfo newSprite = null;

            if(configMap.ContainsKey(_spriteType))
            {
                var config = configMap[_spriteType];

                if(string.IsNullOrEmpty(_infoTitle) || string.IsNullOrEmpty(_infoDescription))
                {
                    _infoTitle = config.infoTitle;
                    _infoDescription = config.infoDescription;
                }

                bool textAndSprite = config.textAndSprite;
                if(textAndSprite && _count >= 1 && _count <= 4)
                {
                    // Count 1 maps to index 0 and count 4 to index 3; the range check above keeps
                    // the index in bounds.
                    var tileSprite = activeVerticalTiles[_count - 1].GetInstance();
                    newSprite = tileSprite;
                    tileSprite.Configure(config, null, _fadeIn);
                    tileSprite.EnableObject();
                    tileSprite.ShowTile(_position, _facingPosition, _infoTitle, _infoDescription);
                }
                else
                {
                    var text = textAndSprite ? activeTextSprite.GetInstance() : activeText.GetInstance();
                    newSprite = text;
                    text.Configure(config, _fadeIn);
                    text.EnableObject();
                    text.ShowTile(_position, _facingPosition, _count.ToString(), _infoTitle, _infoDescription);
                }

                // Added after ShowTile so the map key uses the final position.
                AddSpriteToMap(newSprite);
            }
            else
            {
                Debug.LogErrorFormat("No prefab of type {0} found in TileSpriteManager.tilePrefabs", _spriteType);
            }

            return newSprite;
        }

        /// <summary>
        /// UI icons take no fade, facing or override; they are recorded in infoMap like tiles but
        /// never mark dangerous cells.
        /// </summary>
        public WorldUISprite PlaceWorldUISprite(TileSpriteType _spriteType, GridPosition _position, string _infoTitle = null, string _infoDescription = null)
        {
            if(!Mode.Game() && _spriteType != TileSpriteType.LevelEditorWarning)
                return null;

            HandleNewFrame();

            WorldUISprite newSprite = null;

            if(configMap.ContainsKey(_spriteType))
            {
                var config = configMap[_spriteType];

                if(string.IsNullOrEmpty(_infoTitle) || string.IsNullOrEmpty(_infoDescription))
                {
                    _infoTitle = config.infoTitle;
                    _infoDescription = config.infoDescription;
                }

                newSprite = activeUISprites.GetInstance();
                newSprite.Configure(config);
                newSprite.EnableObject();
                newSprite.ShowTile(_position, _infoTitle, _infoDescription);
                AddSpriteToMap(newSprite);
            }
            else
            {
                Debug.LogErrorFormat("No prefab of type {0} found in TileSpriteManager.tilePrefabs", _spriteType);
            }

            return newSprite;
        }

        /// <summary>
        /// Lines are not recorded in infoMap, so they never appear in GetSpritesAtPosition.
        /// </summary>
        public LineSprite PlaceLineSprite(Vector3 _start, Vector3 _end, int _segments = -1)
        {
            if(Mode.LevelEditor())
                return null;

            HandleNewFrame();
            LineSprite newLine = activeLines.GetInstance();

            // A non-positive count leaves the instance's current segments value in place.
            if(_segments > 0)
                newLine.segments = _segments;

            newLine.EnableObject();
            newLine.ShowLineSprite(_start, _end);

            return newLine;
        }

        public LineSprite PlaceLineSprite(List<Vector3> _points)
        {
            if(Mode.LevelEditor())
                return null;

            HandleNewFrame();
            LineSprite newLine = activeLines.GetInstance();

            newLine.EnableObject();
            newLine.ShowLineSprite(_points);

            return newLine;
        }

        /// <summary>
        /// Needs at least two points; with fewer, the List indexer throws
        /// ArgumentOutOfRangeException. The hit sits on the last point and faces the one before it.
        /// </summary>
        public KnockbackHitPreview PlaceKnockbackHit(List<Vector3> _line, int _damage)
        {
            // End position + facing are last two points in line
            return PlaceKnockbackHit(_line[_line.Count - 1], _line[_line.Count - 2], _damage);
        }

        /// <summary>
        /// Like lines, hits are not added to infoMap.
        /// </summary>
        public KnockbackHitPreview PlaceKnockbackHit(Vector3 _position, Vector3 _facing, int _damage)
        {
            if(Mode.LevelEditor())
                return null;

            HandleNewFrame();

            KnockbackHitPreview newHit = activeHits.GetInstance();
            newHit.EnableObject();

            newHit.Place(_position, _facing, _damage);

            return newHit;
        }

        /// <summary>
        /// Returns the list held in infoMap itself, which is emptied at the next new-frame step; a
        /// cell with no entry yields an empty sequence instead of null.
        /// </summary>
        public IEnumerable<TileInfo> GetSpritesAtPosition(GridPosition _pos)
        {
            if(infoMap.ContainsKey(_pos))
            {
                return infoMap[_pos];
            }

            return Enumerable.Empty<TileInfo>();
        }

        /// <summary>
        /// Returns null for a type not in tileConfigs.
        /// </summary>
        public TileSpriteConfig GetConfigForType(TileSpriteType _type)
        {
            if(configMap.ContainsKey(_type))
            {
                return configMap[_type];
            }

            return null;
        }

        /// <summary>
        /// Opens the info panel only when at least one marker at the cell has info, then adds one
        /// status item per such marker in placement order.
        /// </summary>
        public void ShowTileSpriteInfo(GridPosition _pos)
        {
            var sprites = GetSpritesAtPosition(_pos);
            if(sprites.Count(_sprite => _sprite.HasInfo()) > 0)
            {
                Managers.UI.ShowInfoPanel("Position Info", "");
                foreach(TileInfo sprite in sprites)
                {
                    if(sprite.HasInfo())
                    {
                        var color = sprite.config.color;
                        // The config color is shown fully opaque whatever its alpha.
                        color.a = 1f;
                        // Tile sprites pass the sprite they actually show, which may be an area
                        // override or an indexed sprite; other markers use the config's sprite.
                        if(sprite is TileSprite tileSprite)
                        {
                            Managers.UI.infoPanel.statusItems
                                .ShowStatusItem(tileSprite.infoTitle, tileSprite.infoDescription, color, true, tileSprite.sprite);
                        }
                        else
                        {
                            Managers.UI.infoPanel.statusItems
                                .ShowStatusItem(sprite.infoTitle, sprite.infoDescription, color, true, sprite.config.sprite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys by the grid cell of the marker's current transform position and creates the list on
        /// first use.
        /// </summary>
        void AddSpriteToMap(TileInfo _sprite)
        {
            GridPosition pos = _sprite.transform.position.AsGridPosition();
            if(!infoMap.ContainsKey(pos))
            {
                infoMap.Add(pos, new List<TileInfo>());
            }

            infoMap[pos].Add(_sprite);
        }

        /// <summary>
        /// The work runs at most once per frame: the first call with a higher Time.frameCount does
        /// it, and later calls in the same frame return at once.
        /// </summary>
        void HandleNewFrame()
        {
            int currentFrame = Time.frameCount;
            if(currentFrame > lastFrame)
            {
                // The comparison runs before the swap, and each one covers everything placed since
                // the previous new-frame step.
                HandleDangerousPositions();
                SwapActiveTileSprites();
                lastFrame = currentFrame;
            }
        }

        /// <summary>
        /// Empties both sets, so a following frame with no dangerous placements compares equal and
        /// does not rebuild the nav mesh.
        /// </summary>
        public void ClearDangerousPositions()
        {
            prevDangerousPositions.Clear();
            dangerousPositions.Clear();
        }

        /// <summary>
        /// Trace: a frame places a danger at (2,3); the next step finds prev empty, rebuilds and
        /// swaps so prev holds (2,3). Placing (2,3) again gives equal sets and no rebuild, and a
        /// frame placing none makes prev differ from the empty set and triggers a rebuild.
        /// </summary>
        void HandleDangerousPositions()
        {
            // HashSet apparently ignores insertion order
            if(!prevDangerousPositions.SetEquals(dangerousPositions))
            {
                Dev.RebuildNavMesh(false);

                // Swapping references keeps this frame's set as the previous one without copying;
                // the old previous set becomes the one cleared below.
                var temp = prevDangerousPositions;
                prevDangerousPositions = dangerousPositions;
                dangerousPositions = temp;
            }

            // Runs on both paths: when the sets matched, prev already holds the same cells, so the
            // current set can be emptied.
            dangerousPositions.Clear();
        }

        /// <summary>
        /// Emptying the infoMap lists here leaves them holding only markers placed after this step.
        /// </summary>
        void SwapActiveTileSprites()
        {
            activeTiles.SwapActive();
            activeVerticalTiles.ForEach(_list => _list.SwapActive());
            activeText.SwapActive();
            activeTextSprite.SwapActive();
            activeUISprites.SwapActive();
            activeLines.SwapActive();
            activeHits.SwapActive();

            foreach(var list in infoMap.Values)
            {
                list.Clear();
            }
        }

        void PoolStaleTileSprites()
        {
            activeTiles.PoolStaleObjects();

            activeVerticalTiles.ForEach(_list => _list.PoolStaleObjects());

            activeText.PoolStaleObjects();
            activeTextSprite.PoolStaleObjects();

            activeUISprites.PoolStaleObjects();

            activeLines.PoolStaleObjects();

            activeHits.PoolStaleObjects();
        }

        /// <summary>
        /// Swaps and pools at once, outside the frame check; lastFrame and the dangerous sets are
        /// left unchanged.
        /// </summary>
        public void ClearAllTileSprites()
        {
            SwapActiveTileSprites();
            PoolStaleTileSprites();
        }
    }
}
