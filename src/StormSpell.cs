/*
 * Runs a self-targeted spell that plays a scripted exchange, then damages and knocks back every
 * enemy, makes helicopter enemy doors fall, and after a delay plays a second exchange. StartAction
 * only queues the opening lines and sets actOnceSpeechIsDone, so the real action is deferred.
 * Update polls that flag together with Managers.Speech.completed, and only once both are true does
 * it run the base StartAction, the sound and the animation. GameplayEffect arms afterwordTimer,
 * which Update watches to queue the closing lines. The flag is cleared on instantiation and after
 * loading so that a fresh or restored ability does not act straight away.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.Effects;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/StormSpell")]
public class StormSpell : AbilitySO
{
	/// <summary>
	/// Set by StartAction and cleared by Update once the queued speech has completed; while it is
	/// true, Update waits to run the deferred base StartAction.
	/// </summary>
	private bool actOnceSpeechIsDone = false;
	ManualTimer afterwordTimer = new ManualTimer();
	ManualTimer startActionTimer = new ManualTimer();

	public float delayBeforeAfterword = 1;

	public override void OnInstantiateForPerson()
	{
		actOnceSpeechIsDone = false;
		Dev.Log("StormEarly", "OnInstantiateForPerson, actonce is:", actOnceSpeechIsDone);
	}

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
	{
		// Only the user's own tile is a valid target, which matches FindBestTargetPosition
		// returning the user's position.
		return _targetPosition == _sourcePosition;
	}

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		return user.gridPosition;
	}

	public override void CommitAbility(GridPosition _position)
	{
		Dev.Log("StormEarly", "actOnceSpeechIsDone", actOnceSpeechIsDone);
		base.CommitAbility(_position);
	}

	protected override void StartAction(GridPosition _position)
	{
		actOnceSpeechIsDone = true;
		// Cleared before queueing the lines so that Update cannot act on a true value left over
		// from earlier speech before these lines have played.
		Managers.Speech.completed = false;

		Managers.Characters.TurnCharacterToFaceCharacter(CharacterNames.WitchCop, CharacterNames.Liv);
		Managers.Characters.TurnCharacterToFaceCharacter(CharacterNames.Liv, CharacterNames.WitchCop);
		Managers.Speech.Say(CharacterNames.WitchCop, "You never really researched us, did you Liv?");
		Managers.Speech.Say(CharacterNames.Liv, "Why would I?");
		Managers.Speech.Say(CharacterNames.WitchCop, "Because if your plan relies on air support...");
		Managers.Speech.Say(CharacterNames.WitchCop, "<i>Don't pick a fight with a Storm Witch.</i>");
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		Managers.Speech.EndGameSpeech();
		base.GameplayEffect(_position);
		PlayUseSound();
		// Loops over a copy so that damage changing Lists.Enemies cannot disturb the loop.
		foreach (Enemy _enemyToHit in new List<Enemy>(Lists.Enemies)) {
			CreateImpactEffectAt(_enemyToHit.gridPosition);
			_enemyToHit.TakeDamageAndKnockback(damage, knockback, user.gridPosition, user, false);
		}
		foreach (Wizards.Interactive.EnemyDoor _door in Lists.EnemyDoors) {
			// Only enemy doors that are Helicopter instances fall; other doors are left alone.
			Helicopter _helicopter = _door as Helicopter;
			if (_helicopter != null) _helicopter.Fall();
		}

		// Start conversation and turn people now, after they potentially moved away
		afterwordTimer.SetAndStart(delayBeforeAfterword);
		// Marks the unit as acting for the same span the afterword timer waits.
		Managers.Turn.UnitIsActingFor(delayBeforeAfterword);
	}

	public override void Update()
	{
		base.Update();
		if (actOnceSpeechIsDone && Managers.Speech.completed) {
			actOnceSpeechIsDone = false;
			// Calls the base StartAction rather than this override so the opening lines are not
			// queued again and the flag stays cleared.
			base.StartAction(user.gridPosition);
			PlayImmediateSound();
			TriggerAnimation();
			Dev.Log("StormEarly", "acting now, actonce is:", actOnceSpeechIsDone);
		}
		if (afterwordTimer.Complete) {
			Managers.Characters.TurnCharacterToFaceCharacter(CharacterNames.NavySeer, CharacterNames.WitchCop);
			Managers.Characters.TurnCharacterToFaceCharacter(CharacterNames.WitchCop, CharacterNames.NavySeer);
			Managers.Speech.Say(CharacterNames.NavySeer, "In fairness, I also didn't know you could do that.");
			Managers.Speech.Say(CharacterNames.WitchCop, "You couldn't just let me have this?");
			// Stopping the timer means the afterword lines are queued only once.
			afterwordTimer.Stop();
		}
	}

	public override void FinishLoadingData()
	{
		base.FinishLoadingData();
		actOnceSpeechIsDone = false;
		Dev.Log("StormEarly", "Loaded, actonce is:", actOnceSpeechIsDone);
	}

}
