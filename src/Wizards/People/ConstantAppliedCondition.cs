/*
 * Keeps itself at appliedCount while it keeps being reapplied, and otherwise runs out. Each add
 * resets the count to three, and each Update call from the owning set's Update loop removes one.
 */
using UnityEngine;
using Wizards;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Constant Applied Condition")]
    public class ConstantAppliedCondition : Condition, UpdateableCondition
    {
        public static readonly int appliedCount = 3;

        protected override string GetSaveName()
        {
            return Dev.NormalizeStringNoWhitespace(name, false).Replace("Condition", "");
        }

        //Condition
        public override void OnAdd()
        {
            base.OnAdd();
            // Replaces whatever count AddCondition just set, so stacking never raises the count
            // above appliedCount.
            count = appliedCount;
        }

        //UpdateableCondition
        public void Update()
        {
            // Caps a count raised through ChangeConditionCount before taking one off; e.g. a count
            // of 5 becomes 3, then 2.
            if (count > appliedCount)
            {
                count = appliedCount;
            }
            ChangeCountBy(-1);
            Dev.Log("Corroding", "removed it", Managers.Turn.frame);
        }
    }
}
