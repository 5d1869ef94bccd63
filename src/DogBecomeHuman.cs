/*
 * Self-targeted form switch for druid users: it either returns the user from dog form or toggles
 * every druid's form, depending on onlyUsableAsDog.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/DogBecomeHuman")]
public class DogBecomeHuman : AbilitySO 
{
	[Header("Dog Become Human")]
	public bool onlyUsableAsDog;

	/// <summary>
	/// Only the caster's own cell is a valid target, which FindBestTargetPosition returns directly.
	/// </summary>
	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
	{
		return _targetPosition == _sourcePosition;
	}

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		return _fromPosition;
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		PlayUseSound();

		if (onlyUsableAsDog)
		{
			(user as DruidWizard).ChangeForm(false);
		}
		else 
		{
			(user as DruidWizard)?.ToggleAllDruidsForms();
		}
	}

	public override void DoSomethingOnArrival()
	{
		base.DoSomethingOnArrival();
	}

	/// <summary>
	/// With onlyUsableAsDog set, the user must be a druid currently in dog form; then it needs uses
	/// left (negative maxUses means unlimited), an affordable cost, ability to act and a cooldown
	/// below 1.
	/// </summary>
	public override bool IsAvailable()
	{
		if (!onlyUsableAsDog || (user as DruidWizard)?.isDog == true)
		{
			if (usesRemainingInternal > 0 || maxUses < 0)
			{
				if (user != null)
				{
					if (user.CanAffordAbility(this) && user.IsAbleToAct())
					{
						return TurnsTilAvailable() < 1;
					}
				}
			}
		}
		return false;
	}
}
