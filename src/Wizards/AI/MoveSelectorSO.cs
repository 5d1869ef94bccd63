using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.AI
{
    /// <summary>
    /// Chooses where an enemy moves this turn, among the tiles its move ability can reach.
    /// </summary>
    [CreateAssetMenu(menuName = "AI/Move Selector")]
    public class MoveSelectorSO : ScriptableObject
    {
        /// <summary>
        /// When true, the enemy's path keeps off tiles that would hurt enemies whenever it can.
        /// </summary>
        public bool? avoidTilesHazardousToEnemies;

        /// <summary>
        /// With no ability to line up, prefer a tile in cover from every hostile over closing in.
        /// </summary>
        public bool preferCover;

        /// <summary>
        /// With an ability: the nearest tile (by path) it can be used from, staying put if it already
        /// can; the enemy's own tile when there is none. Without: a covered tile if preferred, else
        /// the tile closest to the nearest hostile.
        /// </summary>
        public GridPosition FindBestMoveOption(Enemy _enemy, AbilitySO _ability = null)
        {
            Dictionary<GridPosition, float> options = new Dictionary<GridPosition, float>();
            options[_enemy.gridPosition] = 0f;
            bool ignoreEnemyDanger = avoidTilesHazardousToEnemies != true;
            Managers.Level.ForEachValidPosition((_x, _z) =>
            {
                var pos = new GridPosition(_x, _z);
                if (pos != _enemy.gridPosition && _enemy.moveAbility.CanTargetPositionFromWithPredictions(pos, _enemy.gridPosition, false, out float navDistance, true, ignoreEnemyDanger))
                {
                    options[pos] = navDistance;
                }
            });

            if (_ability != null)
            {
                var usable = options.Where(_option => _ability.CanBeUsedFrom(_option.Key));
                return usable.Any() ? usable.OrderBy(_option => _option.Value).First().Key : _enemy.gridPosition;
            }

            List<Person> hostiles = (_enemy.GetHostileTargetsList(true) ?? Enumerable.Empty<Person>()).Where(_person => _person.Alive()).ToList();
            if (hostiles.Count == 0)
            {
                return _enemy.gridPosition;
            }
            if (preferCover)
            {
                var covered = options.Where(_option => hostiles.All(_hostile => Dev.PositionIsInCoverFrom(_option.Key, _hostile.gridPosition)));
                if (covered.Any())
                {
                    return covered.OrderBy(_option => _option.Value).First().Key;
                }
            }
            return options.OrderBy(_option => hostiles.Min(_hostile => GridPosition.Distance(_option.Key, _hostile.gridPosition)))
                .ThenBy(_option => _option.Value).First().Key;
        }
    }
}
