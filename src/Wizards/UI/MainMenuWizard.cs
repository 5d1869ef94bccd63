/*
 * Hides menu characters the player has not unlocked, once the stage and main menu have loaded;
 * objects without a Wizard use the fallback character and get its costume art when unlocked.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.UI
{
	public class MainMenuWizard : MonoBehaviour
	{
		public bool alwaysVisible;
		[Tooltip("Assigns a Character is this object has no Wizard script")]
		public CharacterNames fallbackCharacter;

		private void Update()
		{
			if (Managers.Stage.hasBeenLoaded && Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded)
			{
				Wizard wizard = GetComponent<Wizard>();
				if (wizard == null)
				{
					// Activate fallback based on unlock status
					if (!Managers.Progress.IsCharacterUnlocked(fallbackCharacter) )
					{
						gameObject.SetActive(false);
					}
					else
					{
						PersonArtPrefab artPrefab = GetComponent<PersonArtPrefab>();
						Managers.Characters.SetCostumeArtPrefab(artPrefab, fallbackCharacter);
					}
					// While unlocked, the costume is applied again on every frame.
					return;
				}

				if (!alwaysVisible && !Managers.Progress.IsCharacterUnlocked(wizard.classSO.character))
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
