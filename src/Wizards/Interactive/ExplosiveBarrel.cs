/*
 * A destructible object that explodes once its health is gone. Update watches for death: while the
 * object is knocked back or off the ground it only shows a burning effect, and once it is still
 * and grounded it calls Explode. Explode damages and knocks back each solid target whose grid
 * position lies in the blast, stuns people, plays effects and hides the renderers. After that,
 * Update removes the object once its audio source stops playing. A sensitive barrel explodes as
 * soon as it receives any nonzero knockback instead of being pushed.
 */
using Wizards.Effects;
using Wizards.People;
using Wizards.SaveSystem;


namespace Wizards.Interactive
{
    public class ExplosiveBarrel : TargetableObject
    {
        public override bool CanSwap => true;

        public UnityEngine.GameObject pfxPrefab;
        public UnityEngine.GameObject burnPfxPrefab;
        public UnityEngine.AudioClip explosionSound;
        public int damage;
        public int knockback;
        public int stun;
        public int explosionRange;
        [UnityEngine.TextArea]
        public string description;

        public override int InitialArmour => 0;
        public override int stability => 0;

        /// <summary>
        /// Set at the start of Explode so repeated calls do nothing. It also gates removal in
        /// Update.
        /// </summary>
        protected bool exploded;

        protected ContinuousParticleEffect burnPfx;
        public bool sensitive;

        protected virtual void Start()
        {
            Managers.Pool.PreloadIfPoolable(pfxPrefab, Managers.Effects.pfxContainer, 1);
            Managers.Pool.PreloadIfPoolable(burnPfxPrefab, Managers.Effects.pfxContainer, 1);
        }

        protected override void Update()
        {
            base.Update();

            if (!Alive() && !exploded)
            {
                // Dying during knockback or in the air delays the blast until the barrel is
                // resting on the ground.
                if (knockedBack == false && IAmOnGround())
                {
                    Explode();
                }
                else if (burnPfx == null && burnPfxPrefab != null)
                {
                    // The null check on burnPfx means the burn effect is created only once while
                    // the barrel waits to land.
                    burnPfx = Managers.Effects.CreateAsChildOf(burnPfxPrefab, transform).GetComponent<ContinuousParticleEffect>();
                    burnPfx.Play();
                }
            }

            // The renderers are already hidden by Explode, but the object stays until
            // myAudioSource is no longer playing.
            if (exploded && myAudioSource.isPlaying == false)
            {
                Dev.LogSingle("Destroying grenade", "GrenadeThrowing");
                RemoveFromGameplay();
            }
        }

        public virtual void RemoveFromGameplay()
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        public override void OnCursorHover()
        {
            base.OnCursorHover();

            Managers.UI.ShowInfoPanel(displayName, description);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(damage, Managers.StatusItems["Damage"]);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(knockback, Managers.StatusItems["Knockback"]);


            // On hover, marks each tile that passes the explosion-shape test with a hazard sprite,
            // using the same range as Explode.
            Dev.ForEachTileInAxisRange(gridPosition, explosionRange, (_tile) =>
            {
                if (Dev.TileIsInExplosion(gridPosition, _tile, explosionRange))
                {
                    Managers.TileSprite.PlaceTileSprite(TileSprite.TileSpriteType.Hazard, _tile);
                }
            });
        }

        protected override void TakeKnockback(UnityEngine.Vector3 _sourcePosition, int _knockback)
        {
            // Any nonzero knockback, in either direction, triggers the explosion instead of moving
            // a sensitive barrel.
            if (sensitive && _knockback != 0)
            {
                Explode();
            }
            else
            {
                base.TakeKnockback(_sourcePosition, _knockback);
            }
        }

        protected virtual void Explode()
        {
            if (!exploded)
            {
                // Set before any damage is dealt, so a further Explode call made while this one
                // runs returns at once.
                exploded = true;

                Managers.Turn.ActionStartedSignal();

                Managers.Events.Log(displayName, "exploded");
                Dev.Log("BrittlePlant", gameObject.name, GetComponent<PrefabSaveBehaviour>().instanceID, "logging explosion");

                Dev.ForEachTileInAxisRange(transform.position, explosionRange, _tile =>
                    {
                        var _obj = Dev.SolidTargetAtPosition(_tile, false);
                        // The test uses the found object's own grid position rather than the
                        // scanned tile.
                        if (_obj != null && Dev.TileIsInExplosion(gridPosition, _obj.gridPosition, explosionRange))
                        {
                            Dev.Log("MissileKB", "Objective dealing", damage, "damage and", knockback, "kb");
                            // Damage and knockback originate at the barrel's position, and no
                            // damage dealer is passed.
                            _obj.TakeDamageAndKnockback(damage, knockback, transform.position, null, false);
                            var _person = _obj as Wizards.People.Person;
                            if (stun > 0 && _person != null)
                            {
                                // Only Person targets receive the stun, and only when stun is
                                // above zero.
                                _person.conditions.AddCondition("Stunned", stun);
                            }
                        }
                    });

                if (pfxPrefab != null)
                {
                    Dev.InstantiateOrPool(pfxPrefab, transform.position, UnityEngine.Quaternion.identity);
                }

                PlaySound(explosionSound);


                if (burnPfx != null)
                {
                    // Moved to the shared effects container, keeping its world position, so the
                    // burn effect is not destroyed along with the barrel.
                    burnPfx.transform.SetParent(Managers.Effects.pfxContainer, true);
                    burnPfx.Stop(false);
                }

                // Hides every renderer under the barrel so it looks gone while it waits for its
                // sound to end.
                System.Array.ForEach(GetComponentsInChildren<UnityEngine.Renderer>(), r => r.enabled = false);
            }
        }
    }
}
