/*
 * Completes for the NavySeer once one character takes abilitiesNeeded qualifying actions within a
 * single turn. Each "WizardAbilityUsed" message first compares Turn.turnsCompleted with the turn
 * last seen and clears the per-character counts when they differ. It then skips illusions,
 * movement, cover, interactions and zero-cost abilities before counting. Counts are keyed by
 * character name, so progress is the highest count among characters in the current turn, and
 * completion latches in irreversiblyCompleted. Outside the level editor the last turn and each
 * character's count are saved under per-character keys.
 */
using System.Collections.Generic;
using System.Linq;
using static Managers;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class SingleWizardActionsInOneTurnGoal : ConfidenceGoal
    {
        private int abilitiesNeeded;
        private readonly Dictionary<CharacterNames, int> actionsTaken = new();
        /// <summary>
        /// -1 marks that no ability has been recorded yet, so the first ability starts a fresh
        /// turn.
        /// </summary>
        private int turnLastAbilityUsed = -1;

        public override CharacterNames character => CharacterNames.NavySeer;

        public override string goalName => $"Let a single teammate perform {abilitiesNeeded} actions in one turn";

        public override string progressString => $"{AbilitiesUsedThisTurn()} done";

        public SingleWizardActionsInOneTurnGoal()
        {
            abilitiesNeeded = 1;
            actionsTaken = new Dictionary<CharacterNames, int>();
            Managers.Message.StartListening<AbilitySO>("WizardAbilityUsed", this.OnAbilityUsed);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<AbilitySO>("WizardAbilityUsed", this.OnAbilityUsed);
        }

        private int AbilitiesUsedThisTurn()
        {
            // Counts from an earlier turn read as 0, and DefaultIfEmpty keeps Max from throwing
            // when the dictionary is empty.
            if (Turn.turnsCompleted == turnLastAbilityUsed)
            {
                return actionsTaken.Values.DefaultIfEmpty().Max();
            }

            return 0;
        }

        private void OnAbilityUsed(AbilitySO _ability)
        {
            // The turn rollover runs before the filters below, so even an ignored ability clears
            // stale counts from a previous turn.
            if (this.turnLastAbilityUsed != Turn.turnsCompleted)
            {
                this.turnLastAbilityUsed = Turn.turnsCompleted;
                actionsTaken.Clear();
            }

            if (_ability.user is Wizard wizard && wizard.illusion)
            {
                // Illusions don't count towards this - that's what this level is about!
                return;
            }

            // For example, a wizard who casts two 1-point abilities and then moves in one turn
            // counts 2.
            if (_ability is not (Move or TakeCover or UseInteractibleSO) && _ability.actionPointCost > 0)
            {
                // Counts are keyed by character name, not by instance, so all units that map to
                // the same character share one count.
                CharacterNames character = Characters.GetCharacterName(_ability.user);
                if (actionsTaken.ContainsKey(character))
                {
                    actionsTaken[character]++;
                }
                else
                {
                    actionsTaken.Add(character, 1);
                }

                // With a target of 3, the third counted action by one character latches
                // completion, which later turns cannot undo.
                if (AbilitiesUsedThisTurn() >= abilitiesNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
        }


        public override bool IsObjectiveComplete()
        {
            // Reads only the latched flag; the live counts matter only through OnAbilityUsed.
            return irreversiblyCompleted;
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Actions Needed", ref abilitiesNeeded, 3);

            if (changed)
            {
                abilitiesNeeded = UnityEngine.Mathf.Clamp(abilitiesNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            // Resetting to -1 makes the next ability start a new turn window.
            turnLastAbilityUsed = -1;
            actionsTaken.Clear();
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{this.SaveName}AbilitiesNeeded", abilitiesNeeded);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{SaveName}turnLastAbilityUsed", turnLastAbilityUsed);
                foreach (var kvp in actionsTaken)
                {
                    // Keys join SaveName, the character enum name and "Abilities", which matches
                    // the key LoadData builds.
                    _writer.WriteData($"{SaveName}{kvp.Key.ToString()}Abilities", kvp.Value);
                }
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            abilitiesNeeded = _data.GetIntValueOrDefault(SaveName+"AbilitiesNeeded", 1);
            turnLastAbilityUsed = _data.GetIntValueOrDefault(SaveName + "turnLastAbilityUsed", -1);
            actionsTaken.Clear();
            // Only playable characters are looked up, so counts stored under any other character
            // name are not restored.
            foreach (CharacterNames character in CharacterManager.PlayableCharacterList)
            {
                var actionsKey = SaveName + character + "Abilities";
                if (_data.ContainsKey(actionsKey))
                {
                    actionsTaken.Add(character,_data.GetIntValueOrDefault(actionsKey, 0));
                }
            }
        }
    }
}
