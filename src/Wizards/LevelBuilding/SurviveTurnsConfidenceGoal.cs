/*
 * Per-character goal: the chosen playable character must still be alive once
 * Managers.Turn.surviveTurnCount reaches turnsToSurvive. The character is part of SaveName, so
 * each character's goal keeps its data under its own key prefix, and the factory recreates it from
 * that name through CreateFromSaveName. Completion and failure are both worked out on demand by
 * looking the character up. Completion is latched, so a later death no longer counts as failure.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    // Must Survive until X turn passes
    public class SurviveTurnsConfidenceGoal : ConfidenceGoal
    {
        /// <summary>
        /// One save name per playable character, consumed by ConfidenceGoalFactory.Names.
        /// </summary>
        public static IEnumerable<string> Names => Wizards.People.CharacterManager.PlayableCharacterList.Select(_char => GetSaveName(_char));

        protected int turnsToSurvive;

        Wizards.People.CharacterNames setCharacter;
        public override Wizards.People.CharacterNames character => setCharacter;

        public static string BaseName => nameof(SurviveTurnsConfidenceGoal);

        /// <summary>
        /// Replaces the base prefix so every saved key carries the character, e.g.
        /// GetSaveName(character) + "turnsToSurvive".
        /// </summary>
        public override string SaveName => GetSaveName(setCharacter);

        public static string GetSaveName(Wizards.People.CharacterNames _name)
        {
            return BaseName + _name;
        }

        public static SurviveTurnsConfidenceGoal CreateFromSaveName(string _saveName)
        {
            foreach (var name in Wizards.People.CharacterManager.PlayableCharacterList)
            {
                // Needs an exact match on base name plus character enum name; anything else
                // returns null.
                if (_saveName == BaseName + name)
                {
                    return new SurviveTurnsConfidenceGoal(name);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Counts down as turns pass: with 4 to survive and 1 survived it reads "Survive 3 more
        /// turns".
        /// </summary>
        public override string goalName => string.Format("Survive {0} more turns", TurnsRemaining);

        public override string progressString => string.Format("You've survived {0}", Managers.Turn.surviveTurnCount);

        /// <summary>
        /// Floored at 0 so the text never shows a negative count.
        /// </summary>
        int TurnsRemaining => Mathf.Max(0, turnsToSurvive - Managers.Turn.surviveTurnCount);

        public SurviveTurnsConfidenceGoal(Wizards.People.CharacterNames _name)
        {
            setCharacter = _name;
            turnsToSurvive = 4;
        }
        
        /// <summary>
        /// The parameterless form uses CharacterNames.None.
        /// </summary>
        public SurviveTurnsConfidenceGoal() : this(Wizards.People.CharacterNames.None) {}

        public override bool IsObjectiveComplete()
        {
            // Runs on every call: with turnsToSurvive 4 and surviveTurnCount 4, TurnsRemaining is
            // 0, so the latch sets if the character is alive.
            if (TurnsRemaining < 1 && MyWizardIsAlive())
            {
                irreversiblyCompleted = true;
            }
            return base.IsObjectiveComplete();
        }

        public override bool IsObjectiveFailed()
        {
            // A missing or dead character fails the goal only while it is not yet latched
            // complete.
            return !MyWizardIsAlive() && !irreversiblyCompleted;
        }

        System.Boolean MyWizardIsAlive()
        {
            // A character not found in gameplay counts as not alive.
            Wizards.People.Person character = Managers.Characters.FindCharacterInGameplay(setCharacter);
            if (character == null || !character.Alive())
            {
                return false;
            }
            return true;
        }

        public override bool LevelEditorUI()
        {
            // Does not call base. The turn count is clamped to 0..99 after an edit, and 0 makes
            // the goal complete as soon as the character is alive.
            bool wasChanged = Dev.IntField("Before Turn", ref turnsToSurvive, 3);
            if (wasChanged)
            {
                turnsToSurvive = Mathf.Clamp(turnsToSurvive, 0, 99);
            }
            GUILayout.BeginVertical();

            foreach ( Wizards.People.CharacterNames characterName in Wizards.People.CharacterManager.PlayableCharacterList)
            {
                if(Managers.LevelEditor.LayoutButton(characterName.ToString()))
                {
                    // Choosing a character button changes the selection and sets
                    // wasChanged, so the return value reports it as well as the turn field.
                    setCharacter = characterName;
                    wasChanged = true;
                }
            }
            GUILayout.EndVertical();

            return wasChanged;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "turnsToSurvive", turnsToSurvive);
            // The character is written as an enum so LoadData can restore it.
            _writer.WriteData(SaveName + "setCharacterByEnum", setCharacter);
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // Keys are built from the current setCharacter, so the goal must already carry its
            // character before loading, as CreateFromSaveName ensures. An absent count gives 2.
            turnsToSurvive = _data.GetIntValueOrDefault(SaveName + "turnsToSurvive", 2);
            // A missing key keeps the character from construction; a present but unreadable value
            // is logged and falls back to None.
            if (_data.ContainsKey(SaveName + "setCharacterByEnum"))
            {
                var dataChar = _data.GetNullableEnumValue<Wizards.People.CharacterNames>(SaveName + "setCharacterByEnum");
                if (dataChar != null)
                {
                    setCharacter = dataChar.Value;
                }
                else
                {
                    Dev.LogError("SurviveTurnsConfidenceGoal", "Unable to load setCharacter, using default");
                    
                    setCharacter = Wizards.People.CharacterNames.None;
                }
            }
        }
    }
}
