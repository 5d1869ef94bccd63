/*
 * Breaches a door. Start moves the user to the door's post-breach position, faces the far side,
 * hides the health UI for the action and triggers the breach FX. The effect breaks the door,
 * damages any solid target on the opposite tile, briefly slows time and starts a completion
 * countdown. FixedUpdate plays the rune sound once when elapsed time crosses secondsTilRuneSound.
 * It keeps the turn busy until the countdown expires, then calls RemoveAndDestroy.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.Dialog.Speech;
using Wizards.TileSprite;

[CreateAssetMenuAttribute(menuName = "Abilities/Breach Door")]
public class BreachDoor : UseInteractibleSO
{
	[Header("Breach Door")]
	public float secondsTilRuneSound;

	private bool runeSoundPlayed;

	/// <summary>
	/// Null when the interactible is not a Door.
	/// </summary>
	private Door myDoor => myInteractible as Door;
	/// <summary>
	/// -1 means no countdown; it counts down only while positive.
	/// </summary>
	private float secondsTilComplete = -1;

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		return myInteractible.CanTargetPositionFrom(_targetPosition, _fromPosition);
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		Managers.Level.PlayGameplayMusic(false);
		Managers.Speech.HandleMessage(GameSpeechManager.druidSeesPyro);
		user.transform.position = myDoor.GetPostBreachPosition(user.transform.position).AsVector3();

		// If the door's OtherSide is the user's own tile, the user faces the door tile instead.
		var facePosition = myDoor.OtherSide;
		if (facePosition == user.gridPosition)
		{
			facePosition = myInteractible.gridPosition;
		}

		user.InstantFacePosition(facePosition);

		user.myHealthUI.forcedOffForSeconds = actionDuration;
		TriggerAnimation(); // does this ability have an animation?

		myDoor.TriggerBreachFX(user.gridPosition);
		runeSoundPlayed = false;
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		base.GameplayEffect(_position);
		myDoor.BreakFromPosition(_position, false);
		Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);

		// A user standing on the door tile hits the far side; otherwise the door tile itself is
		// hit.
		var damageDudeAt = myDoor.gridPosition == user.gridPosition ? myDoor.OtherSide : myDoor.gridPosition;
		TargetableObject doodad = Dev.SolidTargetAtPosition(damageDudeAt, false);
		if (doodad != null)
		{
			doodad.TakeDamageAndKnockback(
				damage,
				knockback,
				user.gridPosition,
				user
			);
		}

		// Example: actionDuration 2 and animationDelay 0.5 leave 1.5 s before removal.
		secondsTilComplete = actionDuration - animationDelay;
		// letting movement end as soon as these are done this turn.
		user.secondsUntilRegisterMovement = secondsTilComplete;
		Managers.Instructions.HandleMessage(InstructionManager.breachMessage);
		Managers.Time.ChangeTimeScale(
			_newScale: 0.2f,
			_duration: 0.5f, // length of the time slowdown
			_leadOutTime: 0.8f, // length of drifting back to normal
			_startDelay: 0
			);
	}
	public override void FixedUpdate()
	{
		// Fires only on the one step whose interval reaches the threshold. With a threshold of 1.0
		// and a 0.02 step, it fires at 0.99. runeSoundPlayed, reset in StartAction, blocks
		// repeats.
		if (
			secondsSinceOrderGiven != -1f
			&& secondsSinceOrderGiven < secondsTilRuneSound
			&& secondsSinceOrderGiven + Time.fixedDeltaTime >= secondsTilRuneSound
			&& !runeSoundPlayed
			)
		{
			PlayUseSound();
			runeSoundPlayed = true;
		}

		base.FixedUpdate();
		if (secondsTilComplete > 0)
		{
			Dev.Log("JustMoved", "secondsTilComplete", secondsTilComplete);
			Managers.Turn.UnitIsActingSignal();
			secondsTilComplete -= Time.fixedDeltaTime;
			if (secondsTilComplete <= 0)
			{
				secondsTilComplete = -1;
				Dev.Log("BreachDestroy", "Destroy about to be called");
				RemoveAndDestroy();
			}

			// Checked on every countdown tick, so this ability never stays selected while it
			// finishes.
			if (user.SelectedAbility == this)
			{
				user.AutoSelectAbility();
			}
		}
	}

	private void OnDestroy()
	{
		Dev.Log("BreachDestroy", "Destroy event called");
	}

	protected override TileSpriteType GetTileSpriteTypeForTargetPosition(GridPosition _targetPosition)
	{
		// Target tiles always show the Move sprite.
		return TileSpriteType.Move;
	}
}
