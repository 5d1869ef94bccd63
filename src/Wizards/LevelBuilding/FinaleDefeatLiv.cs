using System.Linq;
using UnityEngine;
using Ink.Runtime;
using Wizards.Interactive;
using Wizards.Messages;
using Wizards.Music;
using Wizards.People;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for defeating Liv
	/// </summary>
	public class FinaleDefeatLiv : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// FinaleDefeatLiv constructor
		/// </summary>
		public FinaleDefeatLiv() : base()
		{
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// The displayed clone count is the number of DeathClone conditions on the first Liv not
		/// yet killed.
		/// </summary>
		override public string Name => "Defeat Liv Kennedy: " + Dev.CountStringPluralised(LivMana, "clone") + " remaining";
		override public string Description => "";
		override public bool showHintButton => true;

		/// <summary>
		/// With no Liv present, the count falls back to zero.
		/// </summary>
		int LivMana => (this.CurrentLiv?.conditions.GetConditionCount("DeathClone")).ValueOrZero();
		/// <summary>
		/// Liv instances flagged wasKilled are skipped, so the next living instance becomes the
		/// current one.
		/// </summary>
		LivKennedyBoss CurrentLiv => Lists.Enemies.Select(e => e as LivKennedyBoss).ExcludeNull().Where(liv => !liv.wasKilled).FirstOrDefault();
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Complete once no unkilled Liv remains, or once the current one is no longer alive.
			return this.CurrentLiv == null || !this.CurrentLiv.Alive();
		}

		/// <summary>
		/// Return UI defined by level editor
		/// </summary>
		override public bool LevelEditorUI() { return false; }
		#endregion Methods
	}
}
