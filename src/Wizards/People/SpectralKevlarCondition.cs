/*
 * A condition whose count can be set through its constructor, and which removes itself at the next
 * start of turn.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenuAttribute(menuName = "Conditions/Specral Kevlar")]
    public class SpectralKevlarCondition : Condition
    {
        // constructors
        public SpectralKevlarCondition()
        {
        }

        public SpectralKevlarCondition(int _armour)
        {
            SetCountTo(_armour);
        }

        public override void OnStartOfTurn()
        {
            base.OnStartOfTurn();
            // Removed on every start of turn whatever its count, so it lasts until the next start
            // of turn at most.
            Remove();
        }

    }
}
