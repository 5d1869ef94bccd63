/*
 * Explosive barrel that counts as an objective. The first hit that takes it from alive to dead
 * adds one to cachesDestroyed and grants mana. Moving or removing it rebuilds the nav mesh.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Interactive
{
	public class DestroyableObjective : ExplosiveBarrel
	{
		public override void ReactToBeingMoved()
		{
			base.ReactToBeingMoved();
			Dev.RebuildNavMesh();
		}

		public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
		{
			// Checked before the damage so that further hits on a destroyed object add neither
			// count nor mana.
			var _wasAlive = Alive();
			base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
			if (_wasAlive && !Alive())
			{
				Managers.Turn.cachesDestroyed++;
				Dev.GrantManaIfWizardActedLast("destroying a " + displayName);
			}
		}

		public override void RemoveFromGameplay()
		{
			// Deactivated before the rebuild so the new nav mesh no longer includes it.
			gameObject.SetActive(false);
			Dev.RebuildNavMesh();
			base.RemoveFromGameplay();
		}
		
		public override void OnCursorHover()
		{
			base.OnCursorHover();
			// The mana line is added only when the option is positive.
			if (Managers.Options.ManaFromObjectives > 0)
				Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + Managers.Options.ManaFromObjectives.ToString(), Managers.StatusItems["Mana"], "when destroyed");
		}
	}
}
