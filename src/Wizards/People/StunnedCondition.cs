/*
 * A turn-limited condition whose count is the number of turns left. Adding it logs the duration,
 * and each end of turn takes one away and logs the turns remaining while any are left.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Stunned Condition")]
    public class StunnedCondition : Condition
    {
          // constructors
        public StunnedCondition()
        {
        }

        public StunnedCondition(int _turns)
        {
            SetCountTo(_turns);
        }

        public override void OnStartOfTurn()
        {
            base.OnStartOfTurn();
        }

        // Condition overrides
        public override void OnAdd()
        {
            base.OnAdd();

            Dev.Log("TurretOff", "stunned OnAdd");

            Managers.Events.Log(owner.displayName, "is", displayName, "for", Dev.CountStringPluralised(count, "turn"));
        }

        public override void OnEndOfTurn()
        {
            base.OnEndOfTurn();
            // E.g. stunned for 2: the first end of turn lowers the count to 1 and logs "1 more
            // turn", and the second lowers it to 0 and logs nothing.
            ChangeCountBy(-1);

            if (count > 0)
            {
                Managers.Events.Log(owner.displayName, "is", displayName, "for", Dev.CountStringPluralised(count, "more turn"));
            }
        }
    }
}
