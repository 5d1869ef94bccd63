/*
 * A breakable coffin that explodes once destroyed and resting on the ground. The blast is measured
 * from both tiles the coffin covers, and it damages, knocks back and stuns solid targets in range.
 * Hovering shows its stats and marks the blast tiles as hazards. The hit that destroys it grants
 * mana through Dev. The exploded flag is saved; after loading, the broken model is restored
 * without replaying the blast. StunCoffinProxy reads its public fields and forwards damage to it.
 */
using UnityEngine;
using System;
using Wizards.Effects;
using Wizards.TileSprite;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
    public class StunCoffin : TargetableObject
    {
        public GameObject pfxPrefab;
        public AudioClip explosionSound;

		public int damage;
        public int knockback;               // how far things get knocked back by the explosion
		public int stun;
		public int explosionRange;
        [TextArea] public string description;
        /// <summary>
        /// Set only in Explode or by LoadData. It stops a second explosion, and StunCoffinProxy
        /// reads it to remove itself.
        /// </summary>
        public bool exploded;

        protected ContinuousParticleEffect burnPfx;

        // whether the coffin is damaged by knockback or pushing
        public bool sensitive = false;

		public override bool CanSwap { get { return false; } }
		public override int InitialArmour { get { return 0; } }
		public override int stability { get { return 20; } }

        protected virtual void Start()
        {
            // Pre-warms the pool with pfxPrefab when it is poolable, using the effects container,
            // before any explosion needs it.
            Managers.Pool.PreloadIfPoolable(pfxPrefab, Managers.Effects.pfxContainer);
        }

        // for purposes of the explosion, treat the coffin as taking up two tiles (along its forward direction)
        GridPosition OtherPos
        {
            get
            {
                // One world unit along forward. A coffin at (4,0,7) facing +z gets its second tile
                // from (4,0,8).
                return (transform.position + transform.forward).AsGridPosition();
            }
        }

        #region Update
        protected override void Update()
        {
            base.Update();
            // explode when destroyed (once on the ground, not knocked back)

            if (!Alive() && !exploded && !knockedBack && IAmOnGround())
            {
                // Requiring !knockedBack and IAmOnGround means a coffin destroyed mid-knockback
                // explodes where it lands, not where it was hit.
                Explode();
            }
            if (exploded && !myAudioSource.isPlaying)
            {
                Dev.LogSingle("Destroying grenade", "GrenadeThrowing");
            }
        }
        #endregion

        #region Mouse Events
        public override void OnCursorHover()
        {
            base.OnCursorHover();

            // Damage and stun are listed only when non-zero. The mana line appears only when the
            // ManaFromObjectives option is positive.
            Managers.UI.ShowInfoPanel(displayName, description);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(damage, Managers.StatusItems["Damage"]);
			Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(stun, Managers.StatusItems["Stunned"]);

            if (Managers.Options.ManaFromObjectives > 0)
            {
                Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + Managers.Options.ManaFromObjectives.ToString(), Managers.StatusItems["Mana"], "when destroyed");
            }

            // Hazard sprites cover the whole blast area, including tiles around the second tile.
            ForEachTileInExplosion(_tile =>
            {
                Managers.TileSprite.PlaceTileSprite(TileSpriteType.Hazard, _tile);
            });
        }

        #endregion
        public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            // Alive is sampled before the base call, so mana is granted only on the hit that takes
            // the coffin from alive to dead. Later hits on the wreck grant nothing.
            bool aliveBeforeDamage = Alive();
            base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
            if (aliveBeforeDamage && !Alive())
            {
                Dev.GrantManaIfWizardActedLast($"destroying a {displayName}");
            }
        }

        /// <summary>
        /// The base TakeKnockback is not called. A non-sensitive coffin ignores knockback entirely
        /// here, and a sensitive one turns positive knockback into TakeKnockbackDamage.
        /// </summary>
        protected override void TakeKnockback(Vector3 _sourcePosition, int _knockback)
        {
            if (sensitive && _knockback > 0)
            {
                TakeKnockbackDamage(_knockback);
            }
        }

        /// <summary>
        /// Scans the tiles Dev.ForEachTileInAxisRange yields within explosionRange + 1 of the
        /// coffin's tile; the extra tile lets the scan reach around OtherPos, one tile away. A
        /// yielded tile triggers the action at most once, even when both tiles' explosions cover
        /// it.
        /// </summary>
        public void ForEachTileInExplosion(Action<GridPosition> _action)
        {
            Dev.ForEachTileInAxisRange(gridPosition, explosionRange + 1, (_tile) =>
            {
                if (Dev.TileIsInExplosion(gridPosition, _tile, explosionRange) || Dev.TileIsInExplosion(OtherPos, _tile, explosionRange))
                {
                    _action(_tile);
                }
            });
        }

        #region Exploding

        protected virtual void Explode()
        {
            if (!exploded)
            {
                exploded = true;
                Managers.Turn.ActionStartedSignal();

                Managers.Events.Log(displayName, "exploded");
                Dev.Log("BrittlePlant", gameObject.name, GetComponent<SaveSystem.PrefabSaveBehaviour>().instanceID, "logging explosion");

                ForEachTileInExplosion((_tile) =>
                {
                    // Only the solid target on each tile is hit, with a null damage dealer. Stun
                    // is added only to Persons and only when stun is above zero.
                    TargetableObject victim = _tile.SolidTargetAtPosition();
                    if (victim != null)
                    {
                        victim.TakeDamageAndKnockback(damage, knockback, transform.position, null);
                        Person p = victim as Person;
                        if (stun > 0 && p != null)
                        {
                            p.conditions.AddCondition("Stunned", stun);
                        }
                    }
                });

                if (pfxPrefab != null)
                {
                    // The effect spawns half a unit along forward, between the two covered tiles.
                    Dev.InstantiateOrPool(pfxPrefab, transform.position + transform.forward * 0.5f, Quaternion.identity);
                }

                PlaySound(explosionSound);
                // Switches to the broken model; FinishLoadingData replays the same swap after
                // loading.
                SwapModels();
            }
        }

        private void SwapModels()
        {
            // The default GetComponentsInChildren skips inactive children. CoffinWhole renderers
            // are hidden, CoffinBroken ones shown, and untagged renderers keep their state.
            gameObject.GetComponentsInChildren<Renderer>().ForEach((renderer)=>
            {
                if (renderer.gameObject.CompareTag("CoffinWhole"))
                {
                    renderer.enabled = false;
                }
                else if (renderer.gameObject.CompareTag("CoffinBroken"))
                {
                    renderer.enabled = true;
                }
            });
        }

        #endregion

        public override void SaveData(IDataBlockRecorder writer)
        {
            base.SaveData(writer);
            writer.WriteData("exploded", exploded);
        }

        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            // A save without the key loads as not exploded.
            exploded = data.GetBoolValueOrDefault("exploded", false);
        }

        public override void FinishLoadingData()
        {
            base.FinishLoadingData();

            // Runs after LoadData has set exploded. Only the visuals are restored; Update will not
            // call Explode again because exploded is already true.
            if (exploded)
            {
                SwapModels();
            }
        }
    }
}
