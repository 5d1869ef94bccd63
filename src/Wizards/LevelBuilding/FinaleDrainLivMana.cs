using System.Linq;
using Wizards.Interactive;
using Wizards.Messages;
using Wizards.Music;
using Wizards.People;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for draining Liv of mana
	/// </summary>
	public class FinaleDrainLivMana : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// FinaleDrainLivMana constructor
		/// </summary>
		public FinaleDrainLivMana() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name => "Deplete Liv's Death Clones: " + Dev.CountStringPluralised(LivMana, "clone") + " left";
		/// <summary>
		/// Each DeathClone condition stands for one death she can cheat, and the count shown is her
		/// remaining mana.
		/// </summary>
		override public string Description => "Each time you reduce her health to zero, she spends 1 mana to cheat death.";
		override public bool showHintButton => true;

		LivKennedyBoss CurrentLiv => Lists.Enemies.Select(e => e as LivKennedyBoss).ExcludeNull().Where(liv => !liv.wasKilled).FirstOrDefault();
		/// <summary>
		/// If there is no current Liv, this also reads zero, which completes the objective.
		/// </summary>
		int LivMana => (this.CurrentLiv?.conditions.GetConditionCount("DeathClone")).ValueOrZero();
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Completes as soon as the clone count reaches zero, even while Liv is still alive.
			return (this.LivMana <= 0);
		}

		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI() { return false; }
		#endregion Methods
	}
}
