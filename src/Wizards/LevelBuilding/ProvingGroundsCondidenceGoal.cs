/*
 * Builds one goal per playable character, each requiring that character to finish the level alive.
 * A goal is identified by a save name made of BaseName followed by the character enum's name, so
 * Names lists every possible key and CreateFromSaveName maps a key back to a new goal. The goal
 * stores no progress of its own and checks the level state each time it is asked.
 */
using System.Collections.Generic;
using System.Linq;
using static Managers;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class ProvingGroundsCondidenceGoal : ConfidenceGoal
    {
        private CharacterNames myCharacter;

        public static IEnumerable<string> Names => CharacterManager.PlayableCharacterList.Select((CharacterNames _char)=>GetSaveName(_char));

        public static string BaseName => nameof(ProvingGroundsCondidenceGoal);

        /// <summary>
        /// Overriding SaveName gives each character's goal a distinct key, so goals for different
        /// characters do not overwrite each other's saved data.
        /// </summary>
        public override string SaveName => GetSaveName(myCharacter);

        public static string GetSaveName(CharacterNames _name)
        {
            return BaseName + _name.ToString();
        }

        public static ProvingGroundsCondidenceGoal CreateFromSaveName(string _saveName)
        {
            foreach (var character in CharacterManager.PlayableCharacterList)
            {
                if (_saveName == BaseName + character.ToString())
                {
                    return new ProvingGroundsCondidenceGoal(character);
                }
            }

            // A name that matches no playable character yields null, so callers must check the
            // result.
            return null;
        }

        public override CharacterNames character => myCharacter;

        public override string goalName => $"Complete level with {Characters.GetCharacterDisplayName(myCharacter)}";

        public ProvingGroundsCondidenceGoal(CharacterNames _character)
        {
            this.myCharacter = _character;
        }

        public override bool IsObjectiveComplete()
        {

            // True only when the level is complete and some living real wizard maps to this
            // character.
            if (Turn.LevelIsComplete() && Lists.RealWizards.FirstOrDefault(_wiz => Characters.GetCharacterName(_wiz) == myCharacter && _wiz.Alive()) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
