using System.Linq;
using UnityEngine;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Fail condition for touching an alarm
	/// </summary>
	public class NoAlarmsObjective : LevelObjective
	{
		#region Properties
		override public string Name => "Don't let anyone sound the alarm";

		bool AnyAlarmsSounded => Lists.Alarms.Any(alarm => alarm.sounded);
		#endregion Properties

		#region Methods
		override public bool IsObjectiveComplete()
		{
			// Completes once every other objective is done, so this objective never completes on
			// its own.
			return Managers.Level.objectives.AllObjectivesCompleteExcept(this);
		}

		/// Return true if objective failed
		override public bool IsObjectiveFailed()
		{
			// Any alarm that has sounded fails the level, whoever triggered it.
			return this.AnyAlarmsSounded;
		}

		/// Return UI defined by level editor
		override public bool LevelEditorUI() { return false; }
		#endregion Methods
	}
}
