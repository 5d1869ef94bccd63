using System;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.Music;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for sealing all reinforcement doors
	/// </summary>
	public class SealAllDoorsObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// SealAllDoorsObjective constructor
		/// </summary>
		public SealAllDoorsObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name
		{
			get
			{
				// UnsealedDoorCount comes from the base class; completion requires it to reach
				// zero.
				return Dev.CountAddendumString("Seal all reinforcement doors", this.UnsealedDoorCount);
			}
		}

		override public string Description
		{
			get
			{
				if (Managers.Options.ManaFromObjectives > 0)
				{
					// This extra text only appears when objectives grant mana.
					return "Sealing a door is a free action. You don't need to seal doors that have no enemies left.";
				}
				return null;
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return UI defined by level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			// The editor counts every enemy door, whether or not it is sealable.
			GUILayout.Box(string.Format("{0} doors to seal", Lists.EnemyDoors.Count()));
			return false;
		}


		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Derived classes reuse this same check; only the text differs.
			return this.UnsealedDoorCount == 0;
		}
		#endregion Methods
	}
	/// <summary>
	/// Victory condition for sealing any sealable doors
	/// </summary>
	public class SealSealableDoorsObjective : SealAllDoorsObjective
	{
		#region Constructors
		/// <summary>
		/// SealSealableDoorsObjective constructor
		/// </summary>
		public SealSealableDoorsObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name
		{
			get
			{
				// Same completion rule as the parent, with wording that suggests only sealable
				// doors matter.
				return Dev.CountAddendumString("Seal any sealable doors", this.UnsealedDoorCount);
			}
		}

		override public string Description
		{
			get
			{
				return "";
			}
		}
		#endregion Properties
	}
}
