/*
 * A bomb site used through IEnemyUsable that registers in Lists.BombPlacements while enabled.
 * Until a bomb is placed, it marks each use tile every frame. Use plays the alarm and swaps the
 * marker model for the placed-bomb model. The placed flag is saved so loading restores the placed
 * model.
 */
using UnityEngine;
using Wizards.TileSprite;
using System.Linq;
using Wizards.SaveSystem;
using Wizards.People;
using System.Collections.Generic;

namespace Wizards.Interactive
{
    public class TrainBombPlacement : MonoBehaviour, ISaveableComponent, InfoPanelMouseOver, IEnemyUsable
    {
        public GameObject bombMarker;
        public GameObject bombPlaced;

        /// <summary>
        /// Local-space offsets. UsePositions converts each through the transform to a grid tile, so
        /// the tiles follow the object's position and rotation.
        /// </summary>
        public Vector3[] placementPositions;

        /// <summary>
        /// Not serialised by Unity, so it comes only from Use or LoadData.
        /// </summary>
        [System.NonSerialized] public bool placed = false;

        public IEnumerable<GridPosition> UsePositions
        {
            get { return placementPositions.Select((pos) => transform.TransformPoint(pos).AsGridPosition()); }
        }

        void OnEnable()
        {
            Lists.BombPlacements.Add(this);
        }

        void OnDisable()
        {
            Lists.BombPlacements.Remove(this);
        }

        private void Update()
        {
            // Markers stop being placed as soon as placed is true.
            if (!placed)
            {
                foreach (var pos in UsePositions)
                {
                    Managers.TileSprite.PlaceTileSprite(TileSpriteType.BombPlacement, pos);
                }
            }
        }

        public Vector3 LookAtPosition
        {
            get
            {
                return transform.position;
            }
        }

        public void Use()
        {
            Managers.Sound.PlaySound(Managers.Sound.alarmSound);
            // Setting placed stops Update from drawing the placement markers.
            placed = true;
            SwapModels();
        }

        private void SwapModels()
        {
            bombMarker.SetActive(false);
            bombPlaced.SetActive(true);
        }

        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("placed", placed);
        }

        public void LoadData(DataBlock _data)
        {
            placed = _data.GetBoolValueOrDefault("placed", false);
            // Models are swapped only when placed is true; otherwise the scene's initial models
            // stay as they are.
            if (placed)
            {
                SwapModels();
            }
        }

        public void FinishLoadingData()
        {
            
        }

        public void ShowInfoPanel()
        {
            Managers.UI.ShowInfoPanel("Bomb Placement", "Moss will place the bomb here.");
        }
    }
}
