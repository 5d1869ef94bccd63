/*
 * Keep-alive objective that latches. Once every other objective is complete, no wizard is dead and
 * no unit is acting, it stays complete and can no longer fail, even if wizards die later. The
 * latch is saved with the game but not written in the level editor, and loading without the key
 * sets it to false.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	public class AllWizardsAliveUntilObjectivesComplete : LevelObjective
	{
		public override string Name => "Keep your team alive";

		protected bool irreversiblyCompleted;

		public override bool IsObjectiveFailed()
		{
			Dev.Log("WizardsDead", "Alive now:", Lists.RealWizards.Where(_wizard => _wizard.Alive()).Count(), "Alive at start:", Managers.Turn.wizardsPresentAtStartOfLevel);
			Dev.Log("WizardsDead", AnyWizardsDead);
			return ! irreversiblyCompleted && AnyWizardsDead;
		}
	
		public override bool IsObjectiveComplete()
		{
			// The latch is only set while no unit is acting, so it is never set partway through an
			// action.
			if (Managers.Level.objectives.AllObjectivesCompleteExcept(this) && ! AnyWizardsDead && ! Managers.Turn.GetUnitIsActing())
			{
				irreversiblyCompleted = true;
			}

			return irreversiblyCompleted;
		}
	
		public override bool LevelEditorUI()
		{
			return false;
		}

		public override void SaveData(IDataBlockRecorder _writer)
		{
			base.SaveData(_writer);
			if (! Managers.Save.inLevelEditor)
			{
				_writer.WriteData(SaveName + "irreversiblyCompleted", irreversiblyCompleted);
			}
		}

		public override void LoadData(DataBlock _data)
		{
			base.LoadData(_data);
			irreversiblyCompleted = _data.GetBoolValueOrDefault(SaveName + "irreversiblyCompleted", false);
		}
	}
}
