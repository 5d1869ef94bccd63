/*
 * One row of the character selection. Awake fills it with a button for each unlocked character,
 * and Initialize sets the row number and the starting selection, which the buttons read and
 * overwrite when clicked.
 */
using Wizards.People;
using UnityEngine;
using TMPro;

namespace Wizards.UI
{
	public class MissionCharacterSelectSlot : MonoBehaviour
	{
        public Transform	characterButtonContainer;
        public TextMeshProUGUI rowNumber;
        public GameObject	characterButtonPrefab;
		/// <summary>
		/// Current choice for this row, read by MissionCharacterSelectPanel.OnStart.
		/// </summary>
		public CharacterNames selectedCharacter;

		private void Awake()
		{
			Dev.DestroyChildren(this.characterButtonContainer);
            foreach(CharacterNames _character in Managers.Characters.UnlockedCharacterList)
            {
                var button = GameObject.Instantiate(this.characterButtonPrefab, this.characterButtonContainer)
                    .GetComponent<MissionCharacterSelectButton>();

				button.AssignCharacter(_character, this);
            }
		}

		public void Initialize(int _rowNum, CharacterNames _char)
		{
			this.rowNumber.text = _rowNum.ToString();
			this.selectedCharacter = _char;
		}
	}
}
