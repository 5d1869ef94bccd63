/*
 * Lets a unit switch off the turret on the same GameObject by adding Off with value 1. On the
 * wizards' turn it counts as used when the turret is missing, dead or already Off. It can only be
 * targeted while the turret is alive.
 */
using Wizards.People;

namespace Wizards.Interactive
{
    public class TurretInteractible : Interactible
    {
        private Wizards.People.Turret myTurret;

        protected override void Awake()
        {
            base.Awake();

            // Only Update tolerates a null result here; UsedBy and CanTargetPositionFrom use it
            // directly.
            myTurret = GetComponent<Wizards.People.Turret>();

        }

        void Update()
        {
            if (Managers.Turn.IsWizardTurn())
            {
                used = myTurret == null
                    || !myTurret.Alive()
                    || (myTurret.conditions.HasCondition("Off"));
            }
        }

        public override void UsedBy(Person person)
        {
            base.UsedBy(person);
            Dev.Log("TurretOff", "used by");
            // With Off set, the next wizards'-turn Update marks this interactible used.
            myTurret.conditions.AddCondition("Off", 1);
        }

        public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
        {
            return base.CanTargetPositionFrom(targetPosition, fromPosition) && myTurret.Alive();
        }
    }
}
