/*
 * A condition that loses one count at each end of turn, after the base end-of-turn handling.
 */
using UnityEngine;

namespace Wizards.People
{
	[CreateAssetMenu(menuName = "Conditions/CorrodingCondition")]
	public class CorrodingCondition : Condition
	{
		// Condition overrides
		public override void OnEndOfTurn()
		{
			base.OnEndOfTurn();
			ChangeCountBy(-1);
		}
	}
}
