/*
 * Objective that is complete once no living enemy has a boss class, so a level with no bosses
 * counts as complete from the start. The first time it is found complete while a
 * ResurrectDruidObjective exists and its druid was not resurrected, it sets the ACH_NO_RION
 * achievement. setAchievement stops this instance from setting it again.
 */
using System;
using System.Linq;
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	public class DefeatSiegeClericObjective : LevelObjective
	{
		public override string Name => "Defeat the Siege Cleric";
		public override string Description => "";
		public override bool showHintButton => true;

		private bool setAchievement;

		public DefeatSiegeClericObjective() 
		{
			setAchievement = false;
		}

		public override bool LevelEditorUI() 
		{
			return false;
		}
		
		public override bool IsObjectiveComplete() 
		{
			var isComplete = Lists.Enemies.Where(enemy => enemy.Alive() && enemy.classSO.isBoss).Count() == 0;

			if (isComplete && !setAchievement)
			{ 
				var ach104 = Managers.Level.objectives.OfType<ResurrectDruidObjective>().FirstOrDefault();
				if (ach104 != null && !ach104.druidResurrected)
				{
					Managers.Steam.SetAchievement("ACH_NO_RION");
					setAchievement = true;
				}
			}

			return isComplete;
		}
	}
}
