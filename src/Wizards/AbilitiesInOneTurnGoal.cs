/*
 * Tracks how many distinct non-free abilities the team uses within a single turn. Once that count
 * reaches a threshold set per level, it marks the goal irreversibly complete. The constructor
 * subscribes OnAbilityUsed to the WizardAbilityUsed message, and OnRemoved unsubscribes it. Each
 * message compares the current turnsCompleted with the turn stored on the previous use and clears
 * the set when they differ, so counts never carry across turns. The threshold is always saved,
 * while the per-turn set and its turn are saved only outside the level editor.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class AbilitiesInOneTurnGoal : ConfidenceGoal
    {
        /// <summary>
        /// Threshold set in the level editor and clamped to 1 to 99; it defaults to 1 in the
        /// constructor and on load.
        /// </summary>
        private int abilitiesNeeded;
        /// <summary>
        /// Holds ability class names rather than uses, so the same ability used twice in a turn
        /// counts once.
        /// </summary>
        private HashSet<string> abilitiesUsed = new HashSet<string>();
        /// <summary>
        /// Value of turnsCompleted when the set was last started; -1 means nothing has been
        /// recorded yet.
        /// </summary>
        private int turnLastAbilityUsed = -1;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.NavySeer;
            }
        }

        public override string goalName
        {
            get
            {
                return string.Format("Have the team use {0} different abilities in one turn",abilitiesNeeded);
            }
        }

        public override string progressString
        {
            get
            {
                return string.Format("{0} done", AbilitiesUsedThisTurn());
            }
        }

        public AbilitiesInOneTurnGoal() : base()
        {
            abilitiesNeeded = 1;
            abilitiesUsed = new HashSet<string>();

            Managers.Message.StartListening<AbilitySO>("WizardAbilityUsed", OnAbilityUsed);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<AbilitySO>("WizardAbilityUsed", OnAbilityUsed);
        }

        private int AbilitiesUsedThisTurn()
        {
            // A set left over from an earlier turn reads as zero here without being cleared; the
            // clear waits for the next ability message.
            if(Managers.Turn.turnsCompleted == turnLastAbilityUsed)
            {
                return abilitiesUsed.Count;
            }
            else
            {
                return 0;
            }
        }

        private void OnAbilityUsed(AbilitySO _ability)
        {
            // The turn check runs before the free-ability filter, so even a Move starts a fresh
            // set for the new turn.
            if(turnLastAbilityUsed != Managers.Turn.turnsCompleted)
            {
                turnLastAbilityUsed = Managers.Turn.turnsCompleted;
                abilitiesUsed.Clear();
            }

            // Example with 3 needed: A, A, Move, B in one turn leaves two names in the set, so the
            // goal is not yet complete.
            if(_ability is Move || _ability is TakeCover || _ability is UseInteractibleSO)
            {
                // Don't count any free abilities that we've automatically added to the ability list
            }
            else
            {
                abilitiesUsed.Add(_ability.AbilityClassName);

                if(abilitiesUsed.Count >= abilitiesNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
        }

        public override bool IsObjectiveComplete()
        {
            return irreversiblyCompleted;
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Abilities Needed", ref abilitiesNeeded, turnFieldWidth);
            if(updated)
            {
                abilitiesNeeded = Mathf.Clamp(abilitiesNeeded, 1, 99);
            }
            return updated;
        }

        override public void ResetProgress()
        {
            base.ResetProgress();
            turnLastAbilityUsed = -1;
            abilitiesUsed.Clear();
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "AbilitiesNeeded", abilitiesNeeded);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "turnLastAbilityUsed", turnLastAbilityUsed);
                // Each name is written as its own list entry under the AbilitiesUsed key, and
                // LoadData reads them back as one list.
                foreach(string ability in abilitiesUsed)
                {
                    _writer.WriteListData(SaveName + "AbilitiesUsed", ability);
                }
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            abilitiesNeeded = _data.GetIntValueOrDefault(SaveName + "AbilitiesNeeded", 1);
            turnLastAbilityUsed = _data.GetIntValueOrDefault(SaveName + "turnLastAbilityUsed", -1);
            abilitiesUsed.Clear();
            // The key is absent when the set was empty or the save came from the level editor, and
            // then the set stays cleared.
            if(_data.ContainsKey(SaveName + "AbilitiesUsed"))
            {
                DataList abilityList = _data.FindList(SaveName + "AbilitiesUsed");
                abilitiesUsed.UnionWith(abilityList);
            }
        }
    }
}
