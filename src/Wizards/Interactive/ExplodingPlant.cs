/*
 * A plant that behaves as an explosive barrel with two additions. On its first Update, when
 * brittleToApply is above zero, it adds that many stacks of the Globbed condition to each Person
 * whose tile lies in its explosion area. Loading a save marks the plant as already grown, so that
 * step is skipped. When it explodes, it first collects the living people inside the blast and lets
 * the barrel logic run. It then counts how many of those people are now dead and broadcasts that
 * number as a BrittleBloomKilled message.
 */
using System.Linq;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
    public class ExplodingPlant : ExplosiveBarrel
    {
        /// <summary>
        /// Starts false and flips to true on the first Update, so the Globbed stacks are applied
        /// only once per spawned plant.
        /// </summary>
        public bool grown;
        public int brittleToApply;
        public override bool HidePersonUI => false;

        protected override void Awake()
        {
            base.Awake();
            var _animator = GetComponentInChildren<UnityEngine.Animator>();
            if (_animator != null)
            {
                // Plays the spawn animation only when an Animator exists somewhere under this
                // object.
                _animator.SetTrigger("spawn");
            }
        }

        protected override void Update()
        {
            base.Update();

            if (!grown)
            {
                grown = true;

                if (brittleToApply > 0)
                {
                    Dev.Log("BrittlePlant", "brittle");

                    // Scans the axis range around the plant, then keeps only people whose grid
                    // position passes the explosion-shape test. This brittle pass does not check
                    // whether they are alive.
                    Dev.ForEachTileInAxisRange(transform.position, explosionRange, _tile =>
                        {
                            Dev.Log("BrittlePlant", "tile", _tile);

                            var _person = Dev.SolidTargetAtPosition(_tile, false) as Person;
                            if (_person != null && Dev.TileIsInExplosion(gridPosition, _person.gridPosition, explosionRange))
                            {
                                Dev.Log("BrittlePlant", "Victim in explosion, applying brittle");

                                // Adds brittleToApply stacks at once. For example, a value of 2
                                // gives each victim two Globbed stacks.
                                _person.conditions.AddCondition("Globbed", brittleToApply);

                                Dev.Log("BrittlePlant", _person.conditions.GetConditionCount("Globbed"));
                            }
                        });
                }
            }
        }

        public override void TakeDamage(int _damage, UnityEngine.Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            Dev.Log("PlantDamage", "taking", _damage, "current health before is", currentHealth);
            base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
            Dev.Log("PlantDamage", "current health after is", currentHealth);
        }

        protected override void Explode()
        {
            // The list is filled before base.Explode runs, so it holds only people who were alive
            // before the blast.
            var _inExplosion = new System.Collections.Generic.List<Person>();
            Dev.ForEachTileInAxisRange(transform.position, explosionRange, _tile =>
            {
                var _person = Dev.SolidTargetAtPosition(_tile, false) as Person;
                if (_person != null && _person.Alive() && Dev.TileIsInExplosion(gridPosition, _person.gridPosition, explosionRange))
                {
                    _inExplosion.Add(_person);
                }
            });
            
            Dev.Log("BrittlePlant", "bloom", gameObject.name, GetComponent<PrefabSaveBehaviour>().instanceID, "exploded?", exploded);
            base.Explode();

            // Counts the people from the list who no longer pass Alive after the base explosion
            // has dealt damage. No message is sent when that count is zero.
            var _number = _inExplosion.Count(p => p.Alive() == false);
            if (_number > 0)
            {
                Managers.Message.SendMessage("BrittleBloomKilled", _number.ToString());
            }
        }

        public override void FinishLoadingData()
        {
            base.FinishLoadingData();

            // Set after loading so a restored plant does not apply its Globbed stacks a second
            // time.
            grown = true;
        }
    }
}
