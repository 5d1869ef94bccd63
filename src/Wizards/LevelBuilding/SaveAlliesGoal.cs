/*
 * Requires the player to finish the level with at least alliesRequired friendly units still alive,
 * for the NavySeer. Allies are found among Lists.Enemies by their Wizards allegiance, and the
 * count is recomputed whenever it is asked for, so there is no stored progress and no
 * ResetProgress override. The level editor draws its own GUILayout fields for the count and the
 * display name instead of calling the base editor UI, and both values are always saved.
 */
using System;
using System.Linq;
using static Managers;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class SaveAlliesGoal : ConfidenceGoal
    {
        /// <summary>
        /// how many allies the player wizards need to keep alive
        /// </summary>
        int alliesRequired = 1;
        /// <summary>
        /// what to call them in the info panel (e.g. "Village Elder", "Town Militia Member")
        /// </summary>
        string allyName = "militia soldier";

        public override CharacterNames character => CharacterNames.NavySeer;

        public override string goalName => "Keep " + Dev.CountStringPluralised(alliesRequired, allyName) + " alive";
        public override string progressString => string.Format("{0} alive", AlliesAlive);

        /// <summary>
        /// how many allies enemy team has left alive
        /// still goes down if they get chyron'd)
        /// </summary>
        private int AlliesAlive
        {
            get
            {
                return Lists.Enemies.Count(e => e.allegiance == Allegiance.Wizards && e.Alive());
            }
        }

        public override bool IsObjectiveComplete()
        {
            return Turn.LevelIsComplete() 
                   && AlliesAlive >= alliesRequired;
        }

        public override bool LevelEditorUI()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Allies Needed");
            int curr = alliesRequired;
            string currAlly = allyName;
            try
            {
                // The text field accepts at most 3 characters, and the result is clamped to
                // 1..100, so "999" becomes 100 and "0" becomes 1.
                alliesRequired = int.Parse(GUILayout.TextField(alliesRequired.ToString(), 3));
                alliesRequired = Mathf.Clamp(alliesRequired, 1, 100);
            }
            catch (FormatException)
            {
                // An empty or non-numeric entry makes int.Parse throw, which resets the count to
                // 1.
                alliesRequired = 1;
            }
            
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Ally Name");
            allyName = GUILayout.TextField(allyName, 64);
            GUILayout.EndHorizontal();

            // A change is detected by comparing against the values captured before the fields were
            // drawn.
            return curr != alliesRequired || currAlly != allyName;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{this.SaveName}AlliesRequired", alliesRequired);
            _writer.WriteData($"{this.SaveName}AllyName", allyName);
        }

        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            alliesRequired = data.GetIntValueOrDefault(SaveName + "AlliesRequired", 1);
            // A missing name key yields "militia member".
            allyName = data.GetValueOrDefault(SaveName + "AllyName", "militia member");
        }
    }
}
