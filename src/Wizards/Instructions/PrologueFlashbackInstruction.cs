/*
 * Runs the prologue flashback, where the player can save Liv or the hostage package, foresee the
 * result, then rewind to try the other. Update advances the state held in the save flags,
 * showForsee and showRewind, using the LivSaved and PackageSavedAndSeerCanReach predicates.
 * ShowText reads that state to pick panel entries. The step completes when the turn is committed,
 * or once any turn has been completed.
 */
using System.Linq;
using Wizards.People;
using Wizards.UI;
using UnityEngine;

namespace Wizards.Instructions
{
	public class PrologueFlashbackInstruction : Instruction
	{
		/// <summary>
		/// A save latches only after it has been foreseen (showRewind set), and bothComplete
		/// latches after both; all three are forced true once a turn has completed.
		/// </summary>
		public bool livSaveComplete;
		public bool packageSaveComplete;
		public bool bothComplete;

		/// <summary>
		/// showForsee holds while either save currently holds, and both flags clear when neither
		/// does; showRewind turns on once actions are foreseen while showForsee is set.
		/// </summary>
		bool showForsee;
		bool showRewind;

		public override bool ignoreRewind => Managers.Turn.turnsCompleted == 0;

		public override bool MustBeCompletedThisTurn
		{
			get
			{
				// Required this turn until Liv's save is latched and the package is safe with the
				// seer in reach; Liv latched but the seer out of range still gives true.
				return !livSaveComplete || !PackageSavedAndSeerCanReach();
			}
		}

		public override void Update()
		{
			base.Update();

			if (Managers.Turn.turnsCompleted > 0)
			{
				completed = true;
				livSaveComplete = true;
				packageSaveComplete = true;
				bothComplete = true;
			}

			// The package case wins when both predicates hold, so only its flag can latch in that
			// Update.
			if (PackageSavedAndSeerCanReach())
			{
				if (!packageSaveComplete && showRewind)
				{
					packageSaveComplete = true;
				}

				showForsee = true;
			}
			else if (LivSaved())
			{
				if (!livSaveComplete && showRewind)
				{
					livSaveComplete = true;
				}

				showForsee = true;
			}
			else
			{
				showForsee = false;
				showRewind = false;
			}

			// With both saves latched, bothComplete waits for the package-with-reach state or a
			// cleared showRewind, which the else branch above produces when neither save holds.
			if (livSaveComplete && packageSaveComplete && !bothComplete)
			{
				if (PackageSavedAndSeerCanReach() || !showRewind)
				{
					bothComplete = true;
				}
			}

			// Set last, so a newly shown rewind prompt only reaches the latch tests on the next
			// Update.
			if (showForsee && Managers.Turn.ActionsForeseen())
			{
				showRewind = true;
			}
		}

		protected override void ShowText()
		{
			bool savedLiv = LivSaved();
			bool savedPackage = PackageSaved();
			bool savedBothChance = PackageSavedAndSeerCanReach();

			bool choice = (savedLiv || savedBothChance) && !bothComplete;
			bool AdvancedStage = !bothComplete && showForsee;

			string packageReach = null;
			// This hint is shown only when the package is safe, Liv is not, and the seer cannot
			// reach the hostage.
			if (!savedLiv && savedPackage && !savedBothChance)
			{
				packageReach = "You'll need to be close enough to the package to reach them next turn";
			}

			if (!AdvancedStage)
			{
				AddEntry($"You only have time to save one person", null, InstructionPanelEntry.Status.incomplete);

				// Each save line shows once latched or currently true, or when no save holds, so
				// during a choice only the option being pursued appears.
				if (livSaveComplete || savedLiv || !choice)
				{
					AddEntry("See if there's a way to save Liv", null, livSaveComplete ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
				}

				if (packageSaveComplete || savedPackage || !choice)
				{
					AddEntry("See if there's a way to save the package", !packageSaveComplete ? packageReach : null, packageSaveComplete ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
				}
			}

			if (bothComplete)
			{
				bool hostageAlive = HostageIsAlive();
				InstructionPanelEntry.Status hostageStatus = completed ? InstructionPanelEntry.Status.complete : (hostageAlive ? InstructionPanelEntry.Status.incomplete : InstructionPanelEntry.Status.failed);
				string hostageText = "The package must survive";

				AddEntry(hostageText, hostageAlive ? packageReach : null, hostageStatus);
				Managers.UI.instructionPanel.AppearInstantly();
			}
			else if (!choice)
			{
				Managers.UI.instructionPanel.AppearInstantly();
			}

			if (bothComplete)
			{
				if (savedPackage && showForsee && Managers.Turn.ActionsForeseen())
				{
					AddEntry("The package is safe - end your turn", null, InstructionPanelEntry.Status.incomplete);
					Managers.UI.instructionPanel.AppearInstantly();
				}
			}
			else
			{
				if (showForsee && !showRewind)
				{
					AddEntry("Click foresee to see how this plays out", null, InstructionPanelEntry.Status.incomplete);
					Managers.UI.instructionPanel.AppearInstantly();
				}

				if (showRewind)
				{
					AddEntry("Rewind and try your other objectives", null, InstructionPanelEntry.Status.incomplete);
					Managers.UI.instructionPanel.AppearInstantly();
				}
			}
		}

		public override void HandleMessage(Message _message)
		{
			if (_message == InstructionManager.commitTurnMessage)
			{
				completed = true;
			}
		}

		bool LivSaved()
		{
			return Mode.Game()
				&& !Managers.Turn.GetUnitIsActing()
				&& Lists.LivingPeopleOfAllegiance(Allegiance.Enemies).Count() < 2
				&& Managers.Speech.currentScript.gameplayHasBegun
				&& PersonOfTypeIsAliveAndUntargeted<LivKennedyNPC>();
		}

		bool PackageSaved()
		{
			return Mode.Game()
				&& !Managers.Turn.GetUnitIsActing()
				&& PersonOfTypeIsAliveAndUntargeted<PrologueHostageNPC>()
				&& Managers.Speech.currentScript.gameplayHasBegun;
		}

		bool PackageSavedAndSeerCanReach()
		{
			return PackageSaved() && SeerCanReachHostage();
		}

		/// <summary>
		/// Compares the nav distance from seer to hostage with the seer's move range, e.g. distance
		/// 4 against range 5 gives true; a missing seer, or a missing or dead hostage, gives false.
		/// </summary>
		bool SeerCanReachHostage()
		{
			Person seer = Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer);
			Person hostage = Managers.Characters.FindCharacterInGameplay(CharacterNames.Hostage);

			if (
				seer != null &&
				hostage != null &&
				hostage.Alive() &&
				Dev.FindNavDistanceFromAndTo(seer.gridPosition, hostage.gridPosition, true, true, false) <= seer.moveAbility.range
			)
			{
				return true;
			}

			return false;
		}

		bool HostageIsAlive()
		{
			Person hostage = Managers.Characters.FindCharacterInGameplay(CharacterNames.Hostage);
			if (hostage != null && hostage.Alive())
			{
				return true;
			}

			return false;
		}
	}
}
