/*
 * A condition saved as Gasmask whose count is worn down by damage: each health loss that reaches
 * it lowers the count by the same amount.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/GasmaskCondition")]
    public class GasmaskCondition : Condition, UpdateableCondition
    {
        protected override string GetSaveName()
        {
            return "Gasmask";
        }
        public override void OnAdd()
        {
            base.OnAdd();
        }
      


        public void Update()
        {
        }

        // condition overrides
        public override void OnOwnerHealthChanged(int _change)
        {
            base.OnOwnerHealthChanged(_change);
            // Only losses count; e.g. a change of -2 lowers a count of 3 to 1, while healing
            // leaves it unchanged.
            if (_change < 0)
            {
                ChangeCountBy(_change);
            }
        }
    }
}
