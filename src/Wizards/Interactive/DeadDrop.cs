/*
 * Single-use interactible that is used from the tile one step in front of it. Until it is used,
 * each frame marks that tile with a DeadDrop tile sprite. Only wizards whose class character is
 * RiotPriest qualify for its ability. Hovering shows its name, its description and any nonzero
 * mana gain.
 */
using UnityEngine;
using Wizards.People;
using Wizards.TileSprite;

namespace Wizards.Interactive
{
	public class DeadDrop : Interactible
	{
		public GridPosition UsePosition { get { return (transform.position + transform.forward).AsGridPosition(); } }
		
		/// <summary>
		/// Only the user's tile is checked; _fromPosition is ignored.
		/// </summary>
		public override bool InteractingIsAllowedFromAndTo(GridPosition _position, GridPosition _fromPosition)
		{
			return
			(
				!used
				&& _position == UsePosition
			);
		}
		
		private void Update()
		{
			if (!used)
			{
				Managers.TileSprite.PlaceTileSprite(TileSpriteType.DeadDrop, UsePosition, gridPosition);
			}
		}
		
		public override bool OnCursorOver()
		{
			Managers.UI.ShowInfoPanel(displayName, abilityDescription);
			if (ManaGain() != 0)
				Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + ManaGain().ToString(), Managers.StatusItems["Mana"]);
			return true;
		}
		
		/// <summary>
		/// Every other character fails this check, whatever its position.
		/// </summary>
		protected override bool WizardQualifiesForAbility(Wizard wizard)
		{
			return
			(
				wizard.classSO.character == CharacterNames.RiotPriest
			);
		}
	}
}
