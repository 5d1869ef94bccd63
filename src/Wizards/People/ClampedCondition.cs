/*
 * A condition that lasts one turn: at end of turn it removes itself, destroying its effect object
 * before the base removal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.People {
	[CreateAssetMenu(menuName = "Conditions/Clamped Condition")]
	public class ClampedCondition : Condition {
		public GameObject clampedEffect;
		public override void OnEndOfTurn() {
			base.OnEndOfTurn();
			Remove();
		}
		public override void Remove() {
			Destroy(clampedEffect);
			base.Remove();
		}
	}
}
