/*
 * Hidden objective that is complete once the number of wizards who have blinked out reaches the
 * number present at the start of the level. Its save and load overrides only call the base class.
 */
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding 
{
	public class BlinkOutObjective : LevelObjective
	{
		public override bool hidden => true;

        public override string Name => "Use your Blink Out ability when you're ready to extract";

        public override bool IsObjectiveComplete()
        {
			return Managers.Turn.wizardsBlinkedOut >= Managers.Turn.wizardsPresentAtStartOfLevel;
		}

		public override bool LevelEditorUI()
		{
			return false;
		}

		public override void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
		}

		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
		}
    }
}
