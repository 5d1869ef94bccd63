/*
 * Tracks the mine finale goal: trick the Pyromancer into igniting both the mana vein and the
 * mine's mana stash, then have the WitchCop and RiotPriest wizards alive. The private predicates
 * keep no state and read the People, BurnableMana and Wizards lists and the turn manager's
 * minesManaStash fresh on each call. ShowText builds panel entries from those predicates.
 * CheckIfCompleted needs all of them together with a wizard turn.
 */
using System.Linq;
using Wizards.People;

namespace Wizards.Instructions
{
	public class MineFinaleBurnManaInstruction : Instruction
	{
		protected override bool CanUndoCompletion => true;

		bool PyroExists()
		{
			return Lists.People.Any(p => p.classSO.character == CharacterNames.Pyromancer);
		}

		bool PyroIsAlive()
		{
			// The null-conditional gives a nullable bool when no Pyromancer is found, and
			// HasTrueValue turns it into a plain bool.
			return (Lists.People.FirstOrDefault(p => p.classSO.character == CharacterNames.Pyromancer)?.Alive()).HasTrueValue();
		}

		bool StashDropped()
		{
			return (Managers.Turn.minesManaStash?.fallen).HasTrueValue();
		}

		/// <summary>
		/// Required this turn only when no Pyromancer is in People and at least one burn is still
		/// missing; e.g. vein lit, stash unlit and no Pyromancer gives true.
		/// </summary>
		public override bool MustBeCompletedThisTurn => !PyroExists() && (!ManaVeinIgnited() || !ManaStashIgnited());

		/// <summary>
		/// Stash mana is told apart from vein mana only by a MinesManaStash component; every other
		/// BurnableMana counts as vein.
		/// </summary>
		bool ManaIsMineStash(BurnableMana _mana)
		{
			return _mana.GetComponent<MinesManaStash>() != null;
		}

		bool ManaVeinIgnited()
		{
			return Lists.BurnableMana.Any(_mana =>
				!ManaIsMineStash(_mana) && _mana.ignited
			);
		}

		bool ManaStashIgnited()
		{
			return Lists.BurnableMana.Any(_mana =>
				ManaIsMineStash(_mana) && _mana.ignited
			);
		}

		bool JenAndDallAlive()
		{
			// Both characters must be found alive among Wizards; if either is missing or dead the
			// result is false.
			bool copAlive = false;
			bool riotAlive = false;

			foreach (var w in Lists.Wizards)
			{
				if (w.Alive())
				{
					switch (w.classSO.character)
					{
						case CharacterNames.WitchCop:
							copAlive = true;
							break;
						case CharacterNames.RiotPriest:
							riotAlive = true;
							break;
					}
				}
			}

			return copAlive && riotAlive;
		}

		protected override void ShowText()
		{
			bool stashDropped = StashDropped();
			bool veinBurns = ManaVeinIgnited();
			bool stashBurns = ManaStashIgnited();

			// A dead Pyromancer blocks any remaining burns: if he is still in People he can be
			// resurrected, otherwise the entry is marked failed.
			if (!PyroIsAlive() && (!veinBurns || !stashBurns))
			{
				if (PyroExists())
				{
					AddEntry("Resurrect the Pyromancer", "There's more mana that only he can burn", InstructionPanelEntry.Status.incomplete);
					Managers.UI.instructionPanel.AppearInstantly();
				}
				else
				{
					AddEntry("Rewind and save the Pyromancer", "There's more mana that only he can burn", InstructionPanelEntry.Status.failed);
					Managers.UI.instructionPanel.AppearInstantly();
				}
			}
			else
			{
				AddEntry("Trick the Pyromancer into igniting the primary mana vein", !veinBurns ? "If mildfire starts on any of the tiles in front of the vein, it will ignite" : null, veinBurns ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);

				// After the stash has fallen its own ignition step is shown; before that, a lit
				// vein brings up the survival entry instead.
				if (stashDropped)
				{
					AddEntry("Trick the Pyromancer into igniting the mana stockpile", !stashBurns ? "If mildfire starts on, or adjacent to, any mana crate, the stockpile will ignite" : null, stashBurns ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
					Managers.UI.instructionPanel.AppearInstantly();
				}
				else if (veinBurns)
				{
					AddEntry("Survive til Jen & Dall arrive", null);
					Managers.UI.instructionPanel.AppearInstantly();
				}
			}

			if (stashDropped)
			{
				AddEntry("Resurrect Jen and Dall", null, JenAndDallAlive() ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
				Managers.UI.instructionPanel.AppearInstantly();
			}
		}

		public override void CheckIfCompleted()
		{
			// Recomputed on every check, so a later change to any condition can set completed back
			// to false.
			completed = StashDropped() && JenAndDallAlive() && ManaVeinIgnited() && ManaStashIgnited() && Managers.Turn.IsWizardTurn();
		}
	}
}
