/*
 * Button for choosing one character within a selection slot. Each update it shows the active class
 * image while hovered or while it holds the slot's selected character, and the inactive image
 * otherwise. Clicking writes its character into the slot.
 */
using Wizards.People;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
	public class MissionCharacterSelectButton : Button 
	{
		public Image image;

		private MissionCharacterSelectSlot parent;
		private CharacterNames character;

		public void AssignCharacter(CharacterNames _character, MissionCharacterSelectSlot _parent)
		{
			this.character = _character;
			this.parent = _parent;

			this.image.sprite = Managers.Characters.GetClassData(_character).classPanelInactiveImage;
		}

		protected override void Update()
		{
			base.Update();
			// Until AssignCharacter sets a parent slot, the image is left unchanged.
			if(this.parent != null)
			{
				if(this.parent.selectedCharacter == this.character || this.isHovering)
				{
					this.image.sprite = Managers.Characters.GetClassData(this.character).classPanelImage;
				}
				else
				{
					this.image.sprite = Managers.Characters.GetClassData(this.character).classPanelInactiveImage;
				}
			}
		}

		protected override void OnClicked()
		{
			base.OnClicked();

			this.parent.selectedCharacter = this.character;
		}

		protected override bool ShouldBeVisible()
		{
			return Mode.AnyMenu() && this.gameObject.activeInHierarchy;
		}
	}
}
