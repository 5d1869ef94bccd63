/*
 * A configurable condition saved under its asset name, normalized with "Condition" removed. Its
 * flag makes it remove itself at each end of turn.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Generic Condition")]
    public class GenericCondition : Condition
    {
        public bool removedAtEndOfTurn = false;

        public override void OnEndOfTurn()
        {
            base.OnEndOfTurn();
            
            if (removedAtEndOfTurn) { Remove(); }
        }

        protected override string GetSaveName()
        {
            return Dev.NormalizeStringNoWhitespace(name, false).Replace("Condition", "");
        }
    }
}
