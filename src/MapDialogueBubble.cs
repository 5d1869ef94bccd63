/*
 * Drives a map speech bubble whose text is revealed by a WordByWordText component and whose
 * visibility is the CanvasGroup alpha, where 0 means hidden. Hints tied to a connection and done
 * messages show at once. Custom messages are stored and shown by Update once the delay timer
 * completes. While a connection hint is up, Update hides the bubble as soon as that connection
 * reports it is set correctly, and the OK button follows the reveal's complete flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.People;

/// <summary>
/// Script to attach to the dialogue bubble that's attached to the Seer character.
/// </summary>
public class MapDialogueBubble : MonoBehaviour {

	public TextMeshProUGUI textElement;
	public CanvasGroup canvasGroup;
	public MapConnection currentConnection;

	public WordByWordText wordByWord;

	public RoundedPanel dropShadow;

	private string delayedMessage;
	public GameObject okButton;
	/// <summary>
	/// Holds back the queued custom message; SetAndStart replaces the initial 3 seconds before each
	/// use.
	/// </summary>
	private ManualTimer delay = new ManualTimer(3f);
	private ManualTimer duration = new ManualTimer(1f);

	private void Awake()
	{
		canvasGroup.alpha = 0f;
	}

	public void SetColoursFromClass(ClassData _class)
	{
		dropShadow.color = _class.signatureColour;
		textElement.color = _class.signatureColour;
	}

	public void ShowHintForConnection(MapConnection _connection)
	{
		Dev.Log("HintBug", "ShowHintForConnection", _connection);
		currentConnection = _connection;
		StartShowingText(_connection.hint);
		canvasGroup.alpha = 1f;
	}

	public void ShowDoneMessage(string _message)
	{
		StartShowingText(_message);
		currentConnection = null;
		canvasGroup.alpha = 1f;
	}

	public void ShowDoneMessage(string _message, float _duration)
	{
		ShowDoneMessage(_message);
		duration.SetAndStart(_duration);
	}

	public void ShowCustomMessage(string _message, float _delay, float _duration)
	{
		Managers.Map.framesTilDialogsConsideredGone = 5;
		delay.SetAndStart(_delay);
        duration.SetAndStart(_duration);
        delayedMessage = _message;
	}

	public void ShowCustomMessage(string _message, float _delay, CharacterNames _char)
	{
		// Tints shadow and text with the speaker's signature colour before queuing the text.
		ClassData _class = Managers.Characters.GetClassData(_char);

		SetColoursFromClass(_class);

		delay.SetAndStart(_delay);
		delayedMessage = _message;
	}

	public void ShowCustomMessage(string _message, float textDelay = 0f)
	{
		delay.SetAndStart(textDelay);
		delayedMessage = _message;
	}

	public void Hide()
	{
		currentConnection = null;
		canvasGroup.alpha = 0f;
	}

	public bool IsHidden()
	{
		return canvasGroup.alpha == 0f;
	}

	private void StartShowingText(string text)
	{
		Dev.Log("WordByWordMap", "StartShowing", text);
		// Cleared first so the previous message is not visible before the new reveal starts.
		textElement.text = "";
		wordByWord.eventualText = text;
		wordByWord.Initialise();
		wordByWord.enabled = true;
	}

	private void Update()
	{
		// Once the delay completes, the queued message is shown and the timer stopped so Complete
		// does not show it again on later frames.
		if(delay.Complete)
		{
			StartShowingText(delayedMessage);
			// Cleared so the connection check below cannot hide a custom message.
			currentConnection = null;
			canvasGroup.alpha = 1f;
            delay.Stop();
		}

		okButton.SetActive(wordByWord.complete);

		if(currentConnection != null)
		{
			Dev.Log("HintBubble", currentConnection.gameObject);
			Dev.Log("HintBubble", "Type", currentConnection.myType);


			// Once the hinted connection is set correctly the hint has served its purpose, so the
			// bubble hides itself.
			if(currentConnection.IsSetCorrectly(false))
			{
				Dev.Log("HintBubble", "clearing");
				currentConnection = null;
				canvasGroup.alpha = 0f;
			}
		}

	}
}
