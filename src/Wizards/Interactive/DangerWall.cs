/*
 * Hazard wall that damages objects hitting it and can add a condition to people. Each frame it
 * marks its own tile and the tile it faces with a DangerWall sprite. PlayImpact handles the
 * effects: it plays every child particle effect, plays an optional sound and changes the time
 * scale. ApplyDamage handles the gameplay result and logging. The info panel uses the same guards
 * as ApplyDamage, so the listed damage and condition match what is applied.
 */
using UnityEngine;
using Wizards.Effects;
using Wizards.People;
using Wizards.TileSprite;

namespace Wizards.Interactive
{
	public class DangerWall : MonoBehaviour, InfoPanelMouseOver
	{
		public string displayName;
		public int damage;
		public string conditionClassName;
		public int conditionCount;
		public AudioClip impactSound;

		public GridPosition gridPosition { get { return transform.position.AsGridPosition(); } }
		 
		private void Update()
		{
			// The neighbouring tile one step along the wall's forward axis.
			GridPosition projectedTo = gridPosition + transform.forward.AsGridPosition();
			Managers.TileSprite.PlaceTileSprite(TileSpriteType.DangerWall, gridPosition, projectedTo);
		}
		
		public void PlayImpact()
		{
			System.Array.ForEach(gameObject.GetComponentsInChildren<RepeatableParticleEffect>(), _pfx =>
			{
				_pfx.Play();
			});

			if (impactSound != null)
			{
				Managers.Sound.PlaySound(impactSound, transform.position);
			}

			Managers.Time.ChangeTimeScale(0.2f, 0.5f, 0.8f, 0);
		}
		
		public void ApplyDamage(ActiveObject _obj)
		{
			// A Person gets a log colour and may get a condition; any other ActiveObject only
			// takes the damage.
			Person _person = _obj as Person;
			if (_person != null)
				Managers.Events.SetColour(_person.GetUIColour());
			Managers.Events.Log(_obj.displayName, "hit a", displayName);
			// No damage dealer is passed, and armour is not ignored.
			_obj.TakeDamage(damage, transform.position, null, false);
			// A condition is added only when conditionCount is positive and a class name is set.
			if (_person != null && conditionCount > 0 && !string.IsNullOrEmpty(conditionClassName))
				_person.conditions.AddCondition(conditionClassName, conditionCount);
		}
		
		public void ShowInfoPanel()
		{
			Managers.UI.ShowInfoPanel(displayName, "Inflicts damage when knocked into.");
			if (damage > 0)
				Managers.UI.infoPanel.statusItems.ShowStatusItem(damage, Managers.StatusItems["Damage"]);
			if (conditionCount > 0 && !string.IsNullOrEmpty(conditionClassName))
				Managers.UI.infoPanel.statusItems.ShowStatusItem(conditionCount, (StatusData)Managers.StatusItems.GetConditionMaster(conditionClassName));
		}
    }
}
