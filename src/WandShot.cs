/*
 * Extends a beam attack with two perk-driven behaviours: a knockback bonus at point-blank range
 * and a move refund after a hit. StartOfTurn grants the refund charge, and AffectTarget spends it
 * when the move ability is exhausted. The preview repeats the knockback bonus so the shown result
 * matches the hit. The charge count is saved and loaded so it survives mid-turn saves.
 */
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;
using Wizards;

/// <summary>
/// wand shot primary action
/// </summary>
[CreateAssetMenu(menuName="Abilities/Wand Shot")]
    public class WandShot : BeamAttack
    {
        /// <summary>
        /// Tracks move refunds still available this turn. The value is stored under the save key
        /// supportingFireUsesLeftThisTurn.
        /// </summary>
        [Header("WandShot")]
        // each turn begins with supporting fire 1
        public int refreshingJoltUsesLeftThisTurn;

        protected override void StartAction(GridPosition _position)
        {
            base.StartAction(_position);
            Dev.PauseIfChannel("WandshotPFX");
        }
        public override void StartOfTurn()
        {
            base.StartOfTurn();
            // The charge is set to 1 only when the perk is present; no other line here raises it.
            if (user.HasSpecialPerk("WitchShotGrantsMove")) {
                refreshingJoltUsesLeftThisTurn = 1;
            }
        }

        protected override void AffectTarget(TargetableObject target, int kb, GridPosition kbSource)
        {
            // With the melee perk, adjacent targets take 2 extra knockback; for example, knockback
            // 1 becomes 3.
            if (user.HasSpecialPerk("WitchBoltMelee")
            && Dev.PositionsAreAdjacent(user.gridPosition, target.gridPosition)) {
                kb += 2;
            }
            base.AffectTarget(target, kb, kbSource);
            // A refund happens only when the move has no uses left, so hitting while a move is
            // still available spends no charge. With InfiniteRefreshingJolt the counter still
            // decreases, but the perk alone keeps this branch open.
            if (refreshingJoltUsesLeftThisTurn > 0 || user.HasSpecialPerk("InfiniteRefreshingJolt")) {
                // refresh the move ability by restoring a use
                if (user.moveAbility.UsesRemaining < 1) {
                    user.moveAbility.UsesRemaining = 1;
                    refreshingJoltUsesLeftThisTurn--;
                }
            }
        }

        public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
        {
            if (_targetPosition != null
            && _sourcePosition != null
            && CanTargetPositionFrom(_targetPosition, _sourcePosition)) {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Cursor, _targetPosition);
                Managers.Cursor.Set(CursorManager.CursorType.action);
                SignalAbilityUsePreview();
                TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition, false);
                // could be a blocking piece of furniture too!
                if (target != null)
                {
                    // Applies the same adjacency bonus as AffectTarget, so the previewed knockback
                    // equals what the hit applies.
                    if (user.HasSpecialPerk("WitchBoltMelee")
                    && Dev.PositionsAreAdjacent(user.gridPosition, target.gridPosition)) {
                        target.PreviewDamageAndKnockback(damage,knockback + 2, _sourcePosition);
                    } else {
                        target.PreviewDamageAndKnockback(damage,knockback, _sourcePosition);
                    }
                    SignalRetaliationPreviewForAttackOn(target);
                }
            }
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData (_writer);
            _writer.WriteData("supportingFireUsesLeftThisTurn", refreshingJoltUsesLeftThisTurn);
        }
        public override void LoadData(DataBlock _data)
        {
            base.LoadData (_data);
            refreshingJoltUsesLeftThisTurn = _data.GetIntValueOrDefault("supportingFireUsesLeftThisTurn", 0);
        }
    }
