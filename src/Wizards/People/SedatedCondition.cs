/*
 * Sedation whose forecast damage equals its count. At the end of each foresee phase the owner
 * takes that much damage, a SedativeDamage message carries the amount as text, and a unit is
 * marked as acting for 0.3 seconds.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Sedated Condition")]
    public class SedatedCondition : Condition, ForseeableCondition
    {
		/// <summary>
		/// E.g. a count of 3 forecasts 3 damage, which ConditionSet adds to other forecasts in
		/// GetForseeableConditionDamage.
		/// </summary>
		public int forseenDamage => count;

		// condition overrides
		public override void OnAdd()
        {
            base.OnAdd();

            Dev.Log("PoisonDMG", "Sedated condition added");
            Managers.Events.Log(owner.displayName, "is", displayName);
        }

        public void OnEndOfForeseePhase()
        {
            Dev.Log("PoisonDMG", "Sedated condition ticking");
            owner.TakeDamage(count, owner.transform.position, null);
            Managers.Message.SendMessage("SedativeDamage", count.ToString());
            Managers.Turn.UnitIsActingFor(0.3f);
        }
    }
}
