/*
 * Self-targeted ability that takes a wizard off the level. Only the user's own tile is valid, and
 * the AI always picks it. The effect destroys the user, increments the turn's blink-out count and
 * appends the character to the level's blink-out order. With requireSequentialTurns set, it
 * becomes unavailable once any wizard has blinked out this turn.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

[CreateAssetMenuAttribute(menuName = "Abilities/Blink Out Survive")]
public class BlinkOutSurvive : AbilitySO
{
	public bool requireSequentialTurns;

	public enum Mode
	{
		None,
		Survive,
		Sequential
	}

	protected override void StartAction(GridPosition _position)
	{
		Dev.Log("NoBlink", "StartAction");
		base.StartAction(_position);
		user.InstantFacePosition(_position);
		PlayImmediateSound();
		TriggerAnimation(); // does this ability have an animation?
	}

	public override bool IsAvailable()
	{
		// For example, with requireSequentialTurns on and one wizard already blinked out this
		// turn, this returns false even if the base is available.
		return base.IsAvailable()
			&& !(requireSequentialTurns && Managers.Turn.AnyWizardBlinkedOutThisTurn());
	}

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
	{
		return _sourcePosition == _targetPosition;
	}

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		return _fromPosition;
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		Dev.Log("NoBlink", "GameplayEffect");
		GameObject.Destroy(user.gameObject);
		PlayUseSound();
		// Incremented before the base effect runs, so AnyWizardBlinkedOutThisTurn can see it on
		// later availability checks.
		++Managers.Turn.wizardsBlinkedOut;
		Managers.Level.AddCharacterToBlinkOutOrder(user.classSO.character);
		base.GameplayEffect(_position);
	}


}
