/*
 * Ends the prologue: it destroys the used interactible and the user, stops the music over 1.5 s,
 * fades out, and sends blinkOutMessage to speech along with a "BlinkOut" message.
 */
using UnityEngine;
using Wizards.Dialog.Speech;

[CreateAssetMenuAttribute(menuName = "Abilities/Blink Out Prologue")]
public class BlinkOutPrologue : UseInteractibleSO
{
	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		user.InstantFacePosition(_position);
		PlayImmediateSound();
		TriggerAnimation(); // does this ability have an animation?
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		GameObject.Destroy(myInteractible.gameObject);
		GameObject.Destroy(user.gameObject);
		PlayUseSound();
		Dev.Log("PrologueFinish", "blinkout ability sending msg ", GameSpeechManager.blinkOutMessage);
		Managers.Music.StopMusic(1.5f);
		Managers.Fade.FadeOut(-1f);
		Managers.Speech.HandleMessage(GameSpeechManager.blinkOutMessage);
		Managers.Message.SendMessage("BlinkOut", null);
		// The base effect runs last. Unity defers Destroy until the end of the frame, so the user
		// and interactible still exist here.
		base.GameplayEffect(_position);
	}
}
