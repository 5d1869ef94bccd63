/*
 * A thrown explosive that registers itself in Lists.Grenades while enabled and acts as an action
 * queue entry whose action is to explode. While in flight it keeps the turn manager busy. Once
 * landed, an instant grenade explodes on the next Update, while a delayed one marks its blast
 * tiles with sprites and danger each frame until something calls Explode. Overwatch grenades also
 * explode during FixedUpdate when a moving person enters the blast. After exploding, the model is
 * hidden and Update destroys the object once its audio stops.
 */
using Wizards.AI;
using Wizards.People;


namespace Wizards.Interactive
{
    public class Grenade : Throwable, IActionQueueEntry
    {
        /// <summary>
        /// True when any grenade registered in Lists.Grenades is at the given tile.
        /// </summary>
        public static bool AnyAtPosition(GridPosition _position) =>
                    Dev.ListMemberAtPosition(_position, Lists.Grenades) != null;

        public int damage;
        protected int knockback;
        public int range;
        public UnityEngine.GameObject explosionEffect;
        [UnityEngine.Tooltip("Checks for moving targets this far outside of tiles. Fixes targets moving perfectly along diagonals not getting hit")]
        public float tileAdditionalRadius = -1;
        protected bool instantDetonation;
        public UnityEngine.AudioClip explosionSound;
        public string description;
        protected bool exploded;
        public bool overwatch;
        /// <summary>
        /// Stays at its default value unless overwatch is set.
        /// </summary>
        protected TileSprite.TileSpriteType tileSpriteType;
        public Condition conditionToApply;
        public Person owner;

        protected override void Awake()
        {
            base.Awake();
            // Holds the turn for about two frames right after the grenade is created.
            Managers.Turn.UnitIsActingFor(UnityEngine.Time.deltaTime * 2);
            Dev.Log("MissileKB", "grenade Awake:", damage, "damage and", knockback, "kb");
        }

        /// <summary>
        /// Full setup. It ends by recomputing tileSpriteType so the sprite follows the new
        /// overwatch flag.
        /// </summary>
        public virtual void Configure(
            int _damage, 
            int _knockback,
            string _description,
            bool _instant,
            int _range,
            Person _owner,
            bool _overwatch,
            Condition _condition)
        {
            damage = _damage;
            knockback = _knockback;
            range = _range;
            description = _description;
            instantDetonation = _instant;
            owner = _owner;
            overwatch = _overwatch;
            conditionToApply = _condition;
            Dev.Log("MissileKB", "Grenade getting configured with", damage, "damage and", knockback, "kb");
            SetTileSprite();
        }

        public void Configure(
                    int _damage,
                    int _knockback,
                    string _description,
                    bool _instant,
                    int _range,
                    Person _owner,
                    bool _overwatch = false)
        {
            // This overload passes a null condition, so AffectObject applies no condition.
            Configure(_damage, _knockback, _description, _instant, _range, _owner, _overwatch, null);
        }

        protected void SetTileSprite()
        {
            if (overwatch)
            {
                tileSpriteType = TileSprite.TileSpriteType.Overwatch;
            }
        }

        public override void OnLand()
        {
            base.OnLand();

            Dev.Log("MissileKB", "Grenade landing", damage, "damage and", knockback, "kb");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registered while enabled so AnyAtPosition can find it. OnDisable removes it before
            // the base teardown.
            Lists.Grenades.Add(this);
        }

        protected override void OnDisable()
        {
            Lists.Grenades.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// The queue entry action explodes the grenade and always reports success.
        /// </summary>
        public bool PerformAction()
        {
            Explode();
            return true;
        }

        public virtual void Explode()
        {
            if (!exploded)
            {
                // Holds the turn for a random 0.15 to 0.25 seconds so the explosion has time to
                // play out.
                Managers.Turn.UnitIsActingFor(UnityEngine.Random.Range(0.15f, 0.25f));
                
                if (tileAdditionalRadius > 0)
                {
                    // Distance mode walks every active object, not just the objects found on blast
                    // tiles. A moving object is hit if its ground distance to any blast tile is at
                    // most tileAdditionalRadius. A still object is hit only if its grid position
                    // equals a blast tile.
                    foreach (var _obj in Lists.ActiveObjects)
                    {
                        // _objAffected stops one object being hit again when it is near several
                        // tiles. For example, with a radius of 0.6, a moving object 0.4 from two
                        // blast tiles is affected once.
                        bool _objAffected = false;

                        ForEachTileInExplosion(_tile =>
                            {
                                if (!_objAffected)
                                {
                                    if (_obj.IsMoving)
                                    {
                                        var _distance = Dev.GroundDistanceFromTile(_obj.transform.position, _tile);
                                        if (_distance <= tileAdditionalRadius)
                                        {
                                            AffectObject(_obj);
                                            _objAffected = true;
                                        }
                                    }
                                    else
                                    {
                                        if (_tile == _obj.gridPosition)
                                        {
                                            AffectObject(_obj);
                                            _objAffected = true;
                                        }
                                    }
                                }
                            });
                    }
                }
                else
                {
                    ForEachTileInExplosion(tile =>
                    {
                        // Plain mode hits only the solid target found on each blast tile.
                        var _obj = Dev.SolidTargetAtPosition(tile, false);
                        if (_obj != null)
                        {
                            AffectObject(_obj);
                        }
                    });
                }

                // Set only after every target has been affected.
                exploded = true;

                TriggerExplosionEffects();
            }
        }

        protected void TriggerExplosionEffects()
        {
            if (explosionEffect != null)
            {
                var _start = transform.position + Dev.bulletOffset;
                var _end = transform.position;

                UnityEngine.RaycastHit _rayHit;
                // Casts downward from transform.position plus Dev.bulletOffset, over slightly less
                // than that offset's length, against horizontal surfaces. A hit places the effect
                // on that surface point; otherwise the effect appears at the grenade's position.
                if (UnityEngine.Physics.Raycast(_start, -UnityEngine.Vector3.up, out _rayHit, Dev.bulletOffset.magnitude - 0.01f,
                    (int)Layers.HorizontalSurfaces))
                {
                    _end = _rayHit.point;
                }

                Dev.InstantiateOrPool(explosionEffect, _end, UnityEngine.Quaternion.identity);
            }

            PlaySound(explosionSound);
            // The model is hidden now, while the object itself is destroyed in Update once the
            // sound stops.
            System.Array.ForEach(GetComponentsInChildren<UnityEngine.Renderer>(), r => r.enabled = false);
        }

        protected virtual void AffectObject(ActiveObject victim)
        {
            Dev.Log("MissileKB", "Grenade dealing", damage, "damage and", knockback, "kb");

            var _knockbackToUse = knockback;

            // A victim on the grenade's own tile takes damage but no knockback.
            if (victim.gridPosition == gridPosition)
            {
                _knockbackToUse = 0;
            }

            victim.TakeDamageAndKnockback(damage, _knockbackToUse, transform.position, owner, false);

            var _person = victim as Person;
            if (_person != null)
            {
                if (conditionToApply != null)
                {
                    // Only Person victims receive the condition, added by its SaveName with a
                    // count of 1.
                    _person.conditions.AddCondition(conditionToApply.SaveName, 1);
                }
            }
        }

        protected virtual void ForEachTileInExplosion(System.Action<GridPosition> _action)
        {
            Dev.ForEachTileInExplosion(gridPosition, range, _action);
        }

        protected virtual bool TileIsInExplosion(GridPosition grenadePos, GridPosition checkPos)
        {
            return Dev.TileIsInExplosion(grenadePos, checkPos, range);
        }

        protected override void Update()
        {
            base.Update();

            if (landed && !exploded)
            {
                if (instantDetonation)
                {
                    Explode();
                }
                else
                {
                    // A landed delayed grenade re-marks every blast tile as an overwatch or
                    // default sprite and as dangerous on each frame until it explodes.
                    ForEachTileInExplosion(tilePos =>
                    {
                        Managers.TileSprite.PlaceTileSprite(tileSpriteType, tilePos, displayName, description);
                        Managers.DangerGrid.SetTileAsDangerous(tilePos);
                    });
                }
            }

            // Waits for myAudioSource to stop before destroying the object.
            if (exploded && myAudioSource.isPlaying == false)
            {
                Dev.LogSingle("Destroying grenade", "GrenadeThrowing");
                Destroy(gameObject);
            }
        }

        public bool ShouldExplodeInForeseePhase()
        {
            // Only delayed grenades report that they should explode in the foresee phase.
            return instantDetonation == false;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (landed == false)
            {
                // While in flight, keeps the turn busy two frames ahead on every physics step.
                Managers.Turn.UnitIsActingFor(UnityEngine.Time.deltaTime * 2);
            }

            // Overwatch checks only people who are currently moving, and only after landing and
            // before any explosion.
            if (landed && overwatch && exploded == false)
            {
                foreach (var _person in Lists.People)
                {
                    if (_person.IsMoving)
                    {
                        if (tileAdditionalRadius > 0)
                        {
                            bool _exploded = false;
                            ForEachTileInExplosion(_tile =>
                                {
                                    if (!_exploded)
                                    {
                                        var _distance = Dev.GroundDistanceFromTile(_person.transform.position, _tile);
                                        if (_distance <= tileAdditionalRadius)
                                        {
                                            Explode();
                                            _exploded = true;
                                        }
                                    }
                                });
                            if (_exploded)
                            {
                                // Returns after one explosion, so no more people are checked on
                                // this step.
                                return;
                            }
                        }
                        else
                        {
                            if (TileIsInExplosion(gridPosition, _person.gridPosition))
                            {
                                Explode();
                                return;
                            }
                        }
                    }
                }
            }
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder writer)
        {
            Dev.Log("GrenadeSaving", "Saving grenade", gameObject.name,
                "at", Managers.Turn.frame);

            base.SaveData(writer);

            Dev.Log("MissileKB", "Grenade SaveData", damage, "damage and", knockback, "kb");

            writer.WriteComment("Grenade");


            // These four values are the ones this class writes, on top of whatever the base class
            // saves.
            writer.WriteData("damage", damage);
            writer.WriteData("knockback", knockback);
            writer.WriteData("overwatch", overwatch);
            writer.WriteData("range", range);
        }

        public override void LoadData(SaveSystem.DataBlock data)
        {
            Dev.Log("GrenadeSaving", "Loading grenade", gameObject.name,
                "at", Managers.Turn.frame);

            base.LoadData(data);

            Dev.Log("MissileKB", "Grenade before LoadData", damage, "damage and", knockback, "kb");
            damage = data["damage"].valueAsInt;
            knockback = data["knockback"].valueAsInt;
            overwatch = data["overwatch"].valueAsBool;
            // Range falls back to 1 when the data block has no range entry.
            range = data.GetIntValueOrDefault("range", 1);
            Dev.Log("MissileKB", "Grenade after LoadData", damage, "damage and", knockback, "kb");

            // Recomputes the sprite type from the loaded overwatch flag.
            SetTileSprite();
        }
    }
}
