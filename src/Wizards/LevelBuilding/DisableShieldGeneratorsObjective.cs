using System;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.Music;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for all shield generators off
	/// </summary>
	public class DisableShieldGeneratorsObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// DisableShieldGeneratorsObjective constructor
		/// </summary>
		public DisableShieldGeneratorsObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name
		{
			get
			{
				// The count suffix shows the number of generators not yet used, meaning still
				// active.
				return Dev.CountAddendumString("Disable all shield generators", this.ActiveShieldGenCount);
			}
		}

		override public string Description
		{
			get
			{
				// The hint only appears when the options grant mana for completing objectives.
				if (Managers.Options.ManaFromObjectives > 0)
				{
					return "You can turn off a shield generator from any adjacent tile";
				}
				return null;
			}
		}

		/// <summary>
		/// Read shield gen count from level
		/// </summary>
		int ActiveShieldGenCount => Lists.ShieldGenerators.Where(generator => !generator.used).Count();
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return UI defined by level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			// The editor shows the total number of generators, not just the active ones.
			GUILayout.Box(string.Format("{0} shield gens", Lists.ShieldGenerators.Count()));
			return false;
		}


		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// This is also true on a level with no shield generators.
			return this.ActiveShieldGenCount == 0;
		}
		#endregion Methods
	}
}
