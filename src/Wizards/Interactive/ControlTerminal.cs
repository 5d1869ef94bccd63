/*
 * Objective terminal that can be used only while not yet used, and only from the tile one step in
 * front of it. Until it is used, each frame marks that tile with an Objective tile sprite pointing
 * back at the terminal. It is listed in Lists.ControlTerminals while enabled. Hovering shows its
 * name, its description and any nonzero mana gain.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.TileSprite;

namespace Wizards.Interactive
{
	public class ControlTerminal : Interactible, ISaveableComponent
	{
		public GridPosition UsePosition { get { return (transform.position + transform.forward).AsGridPosition(); } }
		
		/// <summary>
		/// Only the user's tile is checked; _fromPosition plays no part.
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
				// Placed every frame, so the marker stops being drawn from the first frame after
				// used becomes true.
				Managers.TileSprite.PlaceTileSprite(TileSpriteType.Objective, UsePosition, gridPosition);
			}
		}
		
		public override bool OnCursorOver()
		{
			Managers.UI.ShowInfoPanel(displayName, abilityDescription);
			if (ManaGain() != 0)
				Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + ManaGain().ToString(), Managers.StatusItems["Mana"]);
			return true;
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Lists.ControlTerminals.Add(this);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Lists.ControlTerminals.Remove(this);
		}
		
		public override void SaveData(IDataBlockRecorder _writer)
		{
			// The comment is written ahead of the base data so it labels this block in the save
			// output.
			_writer.WriteComment("Objective");
			base.SaveData(_writer);
		}
	}
}
