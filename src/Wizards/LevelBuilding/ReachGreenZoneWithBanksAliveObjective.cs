using System;
using System.Linq;
using UnityEngine;
using Ink.Runtime;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for moving wizard to green zone if banks is alive
	/// </summary>
	public class ReachGreenZoneWithBanksAliveObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// ReachGreenZoneWithBanksAliveObjective constructor
		/// </summary>
		public ReachGreenZoneWithBanksAliveObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name => "Get everyone to the Green Zone";
		override public string Description => "It's OK to die in the Green Zone, as long as Banks survives.";
		#endregion Properties

		#region Methods
		/// <summary>
		/// A wizard is safe only when standing in the Green Zone; there, only Banks, the
		/// NecroMedic, must also be alive.
		/// </summary>
		private bool WizardIsSafe(Wizard wiz)
		{
			if (!Dev.PositionIsGreenZone(wiz.gridPosition))
				return false;
			return wiz.classSO.character != CharacterNames.NecroMedic || wiz.Alive();
		}

		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Every real wizard must be safe, and an empty wizard list completes the objective.
			if (Lists.RealWizards.Any(_wizard => !WizardIsSafe(_wizard)))
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			// Counts tiles tagged "Green Zone" under the level container, so the designer can
			// check there is room for every wizard.
			int tilesPerformingObjective = Managers.Level.levelContainer.GetChildrenWithTag("Green Zone").Count();
			GUILayout.Box(string.Format("{0} Green Zone tiles\nfor {1} wizards", tilesPerformingObjective, Lists.RealWizards.Count()));
			return false;
		}
		#endregion Methods
	}
}
