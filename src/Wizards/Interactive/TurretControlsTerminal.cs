/*
 * A terminal tied to one turret. On the wizards' turn it recomputes whether it counts as used, and
 * swaps console models when that changes. While unused, it marks its use tile every frame, as an
 * objective during HackTurretInstruction. Using it clears Off, adds Hacked with value 1, moves the
 * turret to the wizards' side and recalculates sealed rooms. After loading, a used terminal shows
 * its inactive console.
 */
using Wizards.Instructions;
using Wizards.People;
using Wizards.TileSprite;

namespace Wizards.Interactive
{
    public class TurretControlsTerminal : ControlTerminal
    {
        public Wizards.People.Turret myTurret;
        
        private void Update()
        {
            if (Managers.Turn.IsWizardTurn())
            {
                bool wasUsed = used;
                // Used when the turret is missing, dead, or on the wizards' side and not Off. A
                // wizard-allied turret with Off therefore counts as unused, so it can be switched
                // back on here.
                used = myTurret == null
                    || !myTurret.Alive()
                    || (myTurret.allegiance == Allegiance.Wizards && !myTurret.conditions.HasCondition("Off"));

                // Models swap only when the used state changes, not every frame.
                if (used != wasUsed)
                {
                    SwapModels();
                }
            }

            if (!used)
            {
                if (Managers.Instructions.CurrentInstruction is HackTurretInstruction)
                {
                    Managers.TileSprite.PlaceTileSprite(TileSpriteType.Objective, UsePosition, gridPosition);
                }
                else
                {
                    Managers.TileSprite.PlaceTileSprite(TileSpriteType.TurretControls, UsePosition, gridPosition);
                }
            }
        }

        public override void UsedBy(Person person)
        {
            base.UsedBy(person);
            Dev.Log("TurretHack", "Turret controls usedby");
            if (myTurret != null)
            {
                myTurret.conditions.ClearCondition("Off");
                myTurret.conditions.AddCondition("Hacked", 1);
                // Off is cleared before the allegiance change, so the next Update sees an allied
                // turret without Off and keeps the terminal used.
                myTurret.ChangeAllegiance(Allegiance.Wizards);
                SwapModels();
                Managers.Rooms.RecalculateSealedRooms();
            }
        }

        private void SwapModels()
        {
            // Passing true includes inactive children. This swap deactivates GameObjects, so the
            // default search would miss them on the next swap.
            System.Array.ForEach(gameObject.GetComponentsInChildren<UnityEngine.Renderer>(true), renderer =>
            {
                if (renderer.gameObject.CompareTag("ConsoleActive"))
                {
                    renderer.gameObject.SetActive(!used);
                }
                else if (renderer.gameObject.CompareTag("ConsoleInactive"))
                {
                    renderer.gameObject.SetActive(used);
                }
            });
        }
        public override void FinishLoadingData()
        {
            base.FinishLoadingData();

            if (used)
            {
                SwapModels();
            }
        }
    }
}
