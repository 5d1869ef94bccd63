using UnityEngine;
using Wizards.Interactive;
using Wizards.People;

public class TakeableCoverInteractible : Interactible
{
	protected override bool WizardQualifiesForAbility( Wizard wizard )
	{
		return wizard.HasAbilityOfType<ThrowCover>();
	}

	public override void UsedBy( Person person )
	{
		base.UsedBy( person );
		// Picking the cover up gives back one throw.
		person.GetAbilityOfType<ThrowCover>().UsesRemaining++;
		// Deactivated before Destroy so it stops acting during the rest of this frame.
		gameObject.SetActive( false );
		// Doing it this way so the game can remove it from the
		// list; a "false" activation seems to freeze the thing
		Destroy( gameObject );
		// The removed cover no longer blocks paths.
		Dev.RebuildNavMesh();
	}

	public override bool InteractingIsAllowedFromAndTo(GridPosition _fromPosition, GridPosition _targetPosition)
	{
		// Only from an orthogonally adjacent tile.
		if ( !Dev.PositionsAreOrthogonallyAdjacent( _fromPosition, _targetPosition ) ) return false;

		RaycastHit hit;
		if ( Physics.Raycast( _fromPosition.AsVector3(), ( _targetPosition - _fromPosition ).AsVector3(), out hit, 1, ( int )Layers.WallsAndDoors ) )
		{
			// A wall or door hit in between blocks use, unless the hit is part of this cover.
			if ( hit.collider.GetComponentInParent<TakeableCoverInteractible>() != this )
			{
				return false;
			}
		}
		return true;
	}
}
