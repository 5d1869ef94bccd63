using System;
using System.Linq;
using UnityEngine;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition that servers can be destroyed, but one must survive.
	/// </summary>
	public class ServersMustSurviveObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// ServersMustSurviveObjective constructor
		/// </summary>
		public ServersMustSurviveObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name => "At least one server must survive to finish the transmission";

		/// <summary>
		/// The count is every entry in ServerObjectives, read as intact servers.
		/// </summary>
		override public string Description => string.Format("{0} remain intact", Lists.ServerObjectives.Count());
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return UI defined by level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			GUILayout.Box(string.Format("{0} servers", Lists.ServerObjectives.Count()));
			return false;
		}

		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Completes only when all other objectives are done.
			return Managers.Level.objectives.AllObjectivesCompleteExcept(this);
		}

		/// <summary>
		/// Return true if objective failed
		/// </summary>
		override public bool IsObjectiveFailed()
		{
			// Failure happens once no servers remain.
			return Lists.ServerObjectives.Count() < 1;
		}
		#endregion Methods
	}
}
