/*
 * Interactible that sits on the same object as a SiegeMissile and triggers that missile's
 * controlled explosion once. It can be used from an adjacent tile, and the ability it gives costs
 * 1 action point.
 */
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
	public class DefusableMissile : Interactible, ISaveableComponent
	{
		public override bool InteractingIsAllowedFromAndTo(GridPosition _position, GridPosition _fromPosition)
		{
			return
			(
				!used
				&& Dev.PositionsAreAdjacent(_position,  _fromPosition)
				&& (Dev.NoWallsBetween(_position, _fromPosition) || Dev.FindNavDistanceFromAndTo(_position, _fromPosition) <= 2)
			);
		}
		
		public override void UsedBy(Person _user)
		{
			Dev.Log("MissileUsed", "activatedby");
			// The guard makes a second use only log and never explode again.
			if (!used)
			{
				Dev.Log("MissileUsed", "used false");
				GetComponent<SiegeMissile>().ControlledExplosion();
				used = true;
			}
		}
		
		public override AbilitySO GiveUserAbility(Person user)
		{
			AbilitySO _result = base.GiveUserAbility(user);
			// The base ability is changed before it is returned, so the cost is 1 whatever the
			// base value is.
			_result.actionPointCost = 1;
			return _result;
		}
		
		public override bool OnCursorOver()
		{
			Managers.UI.ShowInfoPanel(displayName, abilityDescription);
			return true;
		}
	}
}
