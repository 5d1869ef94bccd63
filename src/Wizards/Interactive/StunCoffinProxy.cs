/*
 * An extra targetable object on the coffin's second tile. Each frame it copies health, armour and
 * name from its target StunCoffin and moves one unit along the target's forward. It removes itself
 * once the target is gone or has exploded. Hovering shows the target's stats and blast area.
 * Damage aimed at it is routed to the target, first through TransferenceObject while the target is
 * alive. It saves and loads nothing of its own.
 */
using UnityEngine;
using Wizards.TileSprite;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
    public class StunCoffinProxy : TargetableObject
    {
        /// <summary>
        /// Must be assigned. Only InstanceID and Update tolerate a null target; the other members
        /// read it directly.
        /// </summary>
        public StunCoffin target;

        #region Draw Accessors
        public override bool CanSwap { get { return false; } }
        public override int InitialArmour { get { return target.InitialArmour; } }
        public override int stability { get { return target.stability; } }
        /// <summary>
        /// Shares the target's instance ID, or -1 when there is no target.
        /// </summary>
        public override int InstanceID { get { return target != null ? target.InstanceID : -1; } }
        #endregion

        #region Update
        protected override void Update()
        {
            base.Update();


            if (target == null || target.exploded)
            {
                // SetActive(false) takes the proxy out of play at once, while Unity's Destroy only
                // takes effect at the end of the frame.
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            else
            {
                // Copied every frame so the proxy shows the coffin's values. Any change made
                // directly to the proxy's fields is overwritten next frame.
                prefabHealth = target.prefabHealth;
                currentHealth = target.currentHealth;
                currentArmour = target.currentArmour;
                displayName = target.displayName;

                // Same one-unit forward offset the coffin uses for OtherPos, so the proxy stands
                // on that second tile.
                transform.position = target.transform.position + target.transform.forward;
            }
        }
        #endregion

        #region Mouse Events
        public override void OnCursorHover()
        {
            base.OnCursorHover();

            Managers.UI.ShowInfoPanel(displayName, target.description);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(target.damage, Managers.StatusItems["Damage"]);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(target.stun, Managers.StatusItems["Stunned"]);

            if (Managers.Options.ManaFromObjectives > 0)
            {
                Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + Managers.Options.ManaFromObjectives.ToString(), Managers.StatusItems["Mana"], "when destroyed");
            }

            target.ForEachTileInExplosion((_tile) =>
            {
                Managers.TileSprite.PlaceTileSprite(TileSpriteType.Hazard, _tile);
            });
        }

        #endregion
        public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            // transfer to target if alive
            if (target.Alive()
                && TransferenceObject.TryTransferDamage(this, _damage, _sourcePosition, _damageDealer, _ignoreArmour))
            {
                return;
            }
            target.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
        }

        public override void TakeDamageAndKnockback(int _damage, int _knockback, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            // transfer to target if alive
            if (target.Alive()
                && TransferenceObject.TryTransferDamageAndKnockback(this, _damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour))
            {
                return;
            }
            target.TakeDamageAndKnockback(_damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour);
        }

        /// <summary>
        /// Empty because the proxy's state is rebuilt from its target every frame.
        /// </summary>
        public override void SaveData(IDataBlockRecorder writer)
        {
        }

        public override void LoadData(DataBlock data)
        {
            
        }

        public override void FinishLoadingData()
        {
            
        }
    }
}
