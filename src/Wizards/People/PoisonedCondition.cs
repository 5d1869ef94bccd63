/*
 * Poison that forecasts one damage per foresee phase. Unless the level's objectives are complete,
 * it deals that damage at the end of the phase and plays a sound.
 */
using UnityEngine;
using Wizards.Interactive;

namespace Wizards.People
{
	[CreateAssetMenu(menuName = "Conditions/Poisoned")]
	public class PoisonedCondition : Condition, ForseeableCondition
	{
		public AudioClip poisonSound;

		public override void OnAdd()
		{
			base.OnAdd();
			Managers.Events.Log(owner.displayName, "is", displayName);
		}

		public int forseenDamage => 1;
		public void OnEndOfForeseePhase()
		{
			if (!Managers.Level.ObjectivesComplete)
			{
				// At exactly 1 health the owner is killed with the poison animation instead of
				// being damaged, and a unit is marked as acting for 0.3 seconds.
				if (owner.currentHealth == 1)
				{
					owner.myAnimator.SetBool("poison", true);
					owner.GetKilled();
					Managers.Turn.UnitIsActingFor(0.3f);
				}
				else
				{
					owner.TakeDamageAndKnockback(forseenDamage, 0, owner.gridPosition);
				}
				Managers.Sound.PlaySound(poisonSound, SoundType.Gameplay);
			}
		}
	}
}
