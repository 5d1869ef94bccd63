using System.Linq;
using UnityEngine;

namespace Wizards.AI
{
    /// <summary>
    /// Chooses a clear ground tile for something that flies or drops in, such as the helicopter
    /// that lands reinforcements.
    /// </summary>
    [CreateAssetMenu(menuName = "AI/Position Selector")]
    public class PositionSelectorSO : ScriptableObject
    {
        /// <summary>
        /// Tiles nearer than this to a living wizard are not chosen.
        /// </summary>
        public float minDistanceFromWizards = 3f;

        /// <summary>
        /// The clear ground tile closest to the wizards but not within minDistanceFromWizards, other
        /// than the current one; ties go to the tile nearer _from. Null when there is none.
        /// </summary>
        public GridPosition FindBestPosition(GridPosition _from)
        {
            var wizards = Lists.Wizards.Where(_wizard => _wizard.Alive()).ToList();
            GridPosition best = GridPosition.NullGridPosition;
            float bestWizardDistance = float.MaxValue;
            float bestFromDistance = float.MaxValue;
            Managers.Level.ForEachValidPosition((_x, _z) =>
            {
                var pos = new GridPosition(_x, _z);
                if (pos == _from || !Dev.PositionIsClearGround(pos))
                {
                    return;
                }
                float wizardDistance = wizards.Count > 0 ? wizards.Min(_wizard => GridPosition.Distance(pos, _wizard.gridPosition)) : 0f;
                float fromDistance = GridPosition.Distance(pos, _from);
                if (wizardDistance >= minDistanceFromWizards
                    && (wizardDistance < bestWizardDistance || (wizardDistance == bestWizardDistance && fromDistance < bestFromDistance)))
                {
                    best = pos;
                    bestWizardDistance = wizardDistance;
                    bestFromDistance = fromDistance;
                }
            });
            return best;
        }
    }
}
