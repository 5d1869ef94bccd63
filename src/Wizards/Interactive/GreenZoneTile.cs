/*
 * Marks its own tile with a green-zone sprite on every frame in which the tile should be shown.
 */
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
    public class GreenZoneTile : UnityEngine.MonoBehaviour
    {
        public bool turn2Only;

        /// <summary>
        /// Wraps the level's lookup of the ReachGreenZoneAfterBombPlaced objective in a FrameCache
        /// instead of calling it directly each Update.
        /// </summary>
        FrameCache<ReachGreenZoneAfterBombPlaced> delayedObjective = new FrameCache<ReachGreenZoneAfterBombPlaced>(() =>
           Managers.Level.GetObjectiveOfType<ReachGreenZoneAfterBombPlaced>());

        private void Update()
        {
            // turn2Only tiles appear only after at least one completed turn. Other tiles appear
            // unless that objective exists and is hidden.
            if (turn2Only)
            {
                if (Managers.Turn.turnsCompleted >= 1)
                {
                    Managers.TileSprite.PlaceTileSprite(TileSprite.TileSpriteType.GreenZone, transform.position.AsGridPosition());
                }
            }
            else if (delayedObjective.Value == null || !delayedObjective.Value.hidden)
            {
                Managers.TileSprite.PlaceTileSprite(TileSprite.TileSpriteType.GreenZone, transform.position.AsGridPosition());
            }
        }
    }
}
