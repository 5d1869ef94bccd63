/*
 * Broom jump: the user leaves through a window beside its tile and re-enters through a window
 * beside the target. Each of the two indoor tiles needs a 4-adjacent tile that is not ground and
 * can be reached without a wall or door in between. The entry tile must also be free, or hold a
 * unit the BroomPush perk can push. StartAction starts a timer whose delays in Update drive the
 * window breaks, whooshes and the victim's knockback. GameplayEffect teleports the user to the
 * target.
 */
using UnityEngine;
using Wizards;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/Broom")]
public class Broom : AbilitySO
{
	/// <summary>
	/// -1 means idle; it is reset to -1 after the second window break.
	/// </summary>
	private float secondsSinceStartAction = -1;
	public float firstWindowBreakDelay;
	public float secondWindowBreakDelay;
	public float firstWhooshDelay;
	public float secondWhooshDelay;

	private TargetableObject victim;
	public int forcedEntryKnockback;

	/// <summary>
	/// Used only to limit debug logging to the tile last previewed.
	/// </summary>
	private GridPosition lastPreviewedPosition;

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		// The user cannot target its own tile.
		if (_targetPosition == _fromPosition) return false;
		GridPosition indoorPositionToJumpOut = GetOutdoorPositionToJumpOut(_fromPosition);
		if (indoorPositionToJumpOut == null) return false;
		GridPosition indoorPositionToJumpIn = GetOutdoorPositionToEnterBuilding(_targetPosition);
		if (indoorPositionToJumpIn == null) return false;
		return true;
	}

	private GridPosition GetOutdoorPositionToJumpOut(GridPosition _indoorPosition)
	{
		return GetAdjacentOutdoorPositionFor(_indoorPosition, false);
	}

	private GridPosition GetOutdoorPositionToEnterBuilding(GridPosition _indoorPosition)
	{
		return GetAdjacentOutdoorPositionFor(_indoorPosition, true);
	}

	private GridPosition GetAdjacentOutdoorPositionFor(GridPosition _indoorPosition, bool _careIfBlocked)
	{
		GridPosition result = null;
		// Each qualifying neighbour overwrites result, so the last one in iteration order wins.
		Dev.ForEach4DirectionalAdjacentTile(_indoorPosition, adjacent =>
		{
			if (CanLeaveBuildingFromAndTo(_indoorPosition, adjacent))
			{
				if (!_careIfBlocked || !IndoorTileIsBlockedByUnit(_indoorPosition, adjacent))
				{
					result = adjacent;
				}
			}
		});
		return result;
	}

	private bool CanLeaveBuildingFromAndTo(GridPosition inside, GridPosition outside)
	{
		if (Dev.PositionIsOnGround(outside)) return false;
		if (!Dev.PositionIsOnGround(inside)) return false;
		// Any wall or door hit on the line from the inside tile at low-cover height to the outside
		// tile at bullet height rejects the pair.
		if (Physics.Linecast(inside.AsVector3() + Dev.lowCoverOffset, outside.AsVector3() + Dev.bulletOffset, (int)Layers.WallsAndDoors)) return false;
		return true;
	}

	private bool IndoorTileIsBlockedByUnit(GridPosition _indoorPosition, GridPosition _outsidePosition)
	{
		bool debug = _indoorPosition == lastPreviewedPosition;

		if (debug)
		{
			Dev.Log("BroomBlocked", "Start of IndoorTileIsBlockedByUnit for", _indoorPosition, _outsidePosition);
		}
		// The first solid target on the tile other than the user counts as the blocker.
		TargetableObject blockingUnit = Dev.SolidTargetsAtPosition(_indoorPosition, false)
			.FirstOrDefault(_b => _b != user);

		if (debug)
		{
			Dev.Log("BroomBlocked", "Blocked by", blockingUnit);
		}

		// An empty tile that is not walkable ground still blocks.
		if (blockingUnit == null && !Dev.PositionIsWalkableGround(_indoorPosition))
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "no moveable unit, but not walkable ground");
			}
			return true;   // Things like ice must be walkable.
		}

		if (blockingUnit == null)
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "Nothing at all there, all good");
			}
			return false;   // nothing at all is there.
		}

		// only wizards with the perk can do this
		if (!user.HasSpecialPerk("BroomPush"))
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "Don't have perk, blcoked");
			}
			return true;
		}

		// The push lands one step further inside, away from the window. Inside (3,4) with outside
		// (3,5) pushes to (3,3), which must be clear ground.
		if (!Dev.PositionIsClearGround(_indoorPosition + (_indoorPosition - _outsidePosition)))
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "No free space, blocked");
			}
			return true;       // cannot be pushed here
		}

		if (TransferenceObject.ValidTransferenceForProtectee(blockingUnit))
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "Blocker protected by Transference, cannot knockback");
			}
			return true;            // blocker is being protected
		}
		// Stability equal to the knockback blocks: a stability of 2 against a forcedEntryKnockback
		// of 2 cannot be moved.
		if (blockingUnit.stability >= forcedEntryKnockback)
		{
			if (debug)
			{
				Dev.Log("BroomBlocked", "too heavy");
			}
			return true;    // blocker is too heavy to knock away
		}

		// we're all good
		return false;
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		TriggerAnimation();
		user.untargetableForSeconds = actionDuration;
		user.TurnToFacePosition(GetOutdoorPositionToJumpOut(user.gridPosition));
		secondsSinceStartAction = 0;
		// The victim is captured now and knocked back later at the second window break.
		victim = Dev.SolidTargetAtPosition(_position, false);
		Managers.Instructions.HandleMessage(InstructionManager.broomBreach);
	}

	public override void Update()
	{
		base.Update();

		if (secondsSinceStartAction != -1)
		{
			secondsSinceStartAction += Time.deltaTime;
		}
		Dev.Log("WindowBreak", "secondsSinceStartAction", secondsSinceStartAction, "secondWindowBreakDelay", secondWindowBreakDelay);

		if (secondsSinceStartAction.TimerJustPassed(firstWindowBreakDelay))
		{
			Dev.Log("WindowBreak", "first window break");
			Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, GetOutdoorPositionToJumpOut(user.gridPosition));
		}

		if (secondsSinceStartAction.TimerJustPassed(firstWhooshDelay))
		{
			PlayUseSound();
		}

		if (secondsSinceStartAction.TimerJustPassed(secondWhooshDelay))
		{
			PlayUseSound();
		}

		if (secondsSinceStartAction.TimerJustPassed(secondWindowBreakDelay))
		{
			Dev.Log("WindowBreak", "Second window break");
			// Computed from user.gridPosition at that moment, so the entry window depends on where
			// the user stands when this delay passes.
			GridPosition indoorPositionToJumpIn = GetOutdoorPositionToEnterBuilding(user.gridPosition);

			Dev.BreakWindowsBetweenGroundPositions(indoorPositionToJumpIn, user.gridPosition);

			if (victim != null)
			{
				// Deals no damage; the knockback comes from the entry tile, pushing the victim
				// away from the window.
				victim.TakeDamageAndKnockback(0, forcedEntryKnockback, indoorPositionToJumpIn, user);

				Managers.Sound.PlaySound(impactSound, user.transform.position, SoundType.Gameplay);
			}
			Managers.Level.RecalculateRoomsAfterAction();
			// Returning to -1 stops the timer, so none of the delays can fire again.
			secondsSinceStartAction = -1;
		}

	}

	protected override void GameplayEffect(GridPosition _position)
	{
		base.GameplayEffect(_position);
		Dev.Log("BroomBlocked", "GameplayEffect for", _position);

		user.transform.position = _position.AsVector3();
		GridPosition indoorPositionToJumpIn = GetOutdoorPositionToEnterBuilding(_position);
		// Faces away from the entry window: a user at (3,3) with the window tile at (3,5) faces
		// (3,1).
		user.InstantFacePosition(user.gridPosition + (user.gridPosition - indoorPositionToJumpIn));
	}

	public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
	{
		base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);
		lastPreviewedPosition = _targetPosition;
	}
}
