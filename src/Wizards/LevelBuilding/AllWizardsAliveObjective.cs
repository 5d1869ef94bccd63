/*
 * Level objective that fails when any wizard is dead and is complete once every other objective in
 * the level is complete. Each failure check logs the living and starting wizard counts on the
 * WizardsDead channel.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	public class AllWizardsAliveObjective : LevelObjective
	{
		public override string Name => "Keep your team alive";

		public override bool IsObjectiveFailed()
		{
			Dev.Log("WizardsDead", "Alive now:", Lists.RealWizards.Where(_wizard => _wizard.Alive()).Count(), "Alive at start:", Managers.Turn.wizardsPresentAtStartOfLevel);
			Dev.Log("WizardsDead", AnyWizardsDead);
			return AnyWizardsDead;
		}
	
		public override bool IsObjectiveComplete()
		{
			return Managers.Level.objectives.AllObjectivesCompleteExcept(this);
		}
	
		public override bool LevelEditorUI()
		{
			return false;
		}
	}
}
