/*
 * Presents several ConversationCanvas objects as a single IConversationCanvas, with only the one
 * at index visible. Calls that change content go to every canvas so they all hold the same
 * bubbles, while queries and choice handling use only the current canvas. Start activates all
 * canvases transparently, initializes them, waits one frame and then leaves only the current one
 * active. TriggerChange advances the index cyclically, swaps which canvas is active and fades the
 * new one in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;

namespace Wizards.Dialog
{
	// manage multiple conversation canvases - we call all it's methods you've seen on ConversationCanvas and it passes them on to the canvases it has referenced
	public class ConversationCanvasCycler : TagHandler, IConversationCanvas

	{
		public List<ConversationCanvas> canvases;

		/// <summary>
		/// Index of the visible canvas; currentCanvas needs a non-empty list.
		/// </summary>
		int index = 0;
		/// <summary>
		/// Fade-in time in seconds; at zero or below the fade loop is skipped and alpha goes
		/// straight to 1.
		/// </summary>
		public float appearTime;
		/// <summary>
		/// Requested enabled state, applied only to the current canvas when ToggleCanvases runs.
		/// </summary>
		private bool canvasEnabledInternal = true;
		GameObject IConversationCanvas.gameObject => base.gameObject;
		public bool ClickToEnd => true;
		public ConversationCanvas currentCanvas => canvases[index];
		public bool CanvasEnabled
		{
			get => canvasEnabledInternal;
			set
			{
				// Refreshes the canvases only when the value actually changes.
				if (value != canvasEnabledInternal)
				{
					canvasEnabledInternal = value;
					ToggleCanvases();
				}
			}
		}

		public bool PreviewPlayerChoices => currentCanvas.PreviewPlayerChoices;
		public string PlayerTag => currentCanvas.PlayerTag;
		public string NonPlayerTag => currentCanvas.NonPlayerTag;
		public Color? PlayerSpeechColor => currentCanvas.PlayerSpeechColor;
		public bool ShowingChoices => currentCanvas.ShowingChoices;
		public int SpeechBubbleCount => currentCanvas.SpeechBubbleCount;
		public bool DialogIsScrolled => currentCanvas.DialogIsScrolled;


		protected override void Start()
		{
			base.Start(); // tag handler begins waiting for change tags
			StartCoroutine(InitializeCanvasesRoutine());
		}

		/// <summary>
		/// Activating each canvas lets its Awake run, and Initialize then records its resting y.
		/// Alpha 0 hides all the canvases while they are active together. After one frame, alpha is
		/// restored and ToggleCanvases deactivates every canvas except the current one.
		/// </summary>
		IEnumerator InitializeCanvasesRoutine()
		{
			foreach (var canvas in canvases)
			{
				canvas.gameObject.SetActive(true);
				canvas.canvasGroup.alpha = 0;
				canvas.Initialize();
			}

			yield return null; // skip frame so the children can awake and start 

			foreach (var canvas in canvases)
			{
				canvas.canvasGroup.alpha = 1;
			}

			ToggleCanvases();
			yield break;
		}

		protected override void TriggerChange()
		{
			// With three canvases, index 2 wraps back to 0.
			index = (index + 1) % canvases.Count; // switch canvases
			ToggleCanvases();
			StartCoroutine(NewCanvasAppearRoutine());
		}

		void ToggleCanvases()
		{
			for (int i = 0; i < canvases.Count; i++)
			{
				if (i == index) // i and index (current canvas) match, clear to be used
				{
					canvases[i].gameObject.SetActive(true);
					// Only the current canvas receives the stored enabled state; the others are
					// deactivated whatever that state is.
					canvases[i].CanvasEnabled = canvasEnabledInternal;
					canvases[i].UpdateLayout();
				}
				else
					canvases[i].gameObject.SetActive(false);
			}
		}

		private IEnumerator NewCanvasAppearRoutine()
		{
			// fade in new canvas over the previous one
			currentCanvas.canvasGroup.alpha = 0;

			// Alpha equals the elapsed time divided by appearTime, so with appearTime 0.5 the
			// alpha is 0.5 after 0.25 s; it is set to 1 afterwards because the loop stops short of
			// 1.
			for (float _timer = 0; _timer < appearTime; _timer += UnityEngine.Time.deltaTime)
			{
				currentCanvas.canvasGroup.alpha = _timer / appearTime;
				yield return null;
			}

			currentCanvas.canvasGroup.alpha = 1;
		}

		public void SelectChoice(int _index) // gamepad input uses InputManager to index into the list of buttons
		{
			currentCanvas.SelectChoice(_index);
		}

		public void AddChoice(Choice _choice, DialogChoiceButton.OnClickChoice selectChoice, DialogChoiceButton.OnHoverChoice hoverChoice, string _speakerTag, bool _moveOn)
		{
			currentCanvas.AddChoice(_choice, selectChoice, hoverChoice, _speakerTag, _moveOn);
		}

		public void MoveMouseOutOfChoices()
		{
			currentCanvas.MoveMouseOutOfChoices();
		}

		public void AddHeight(float _height)
		{
			foreach (var canvas in canvases)
			{
				canvas.AddHeight(_height);
			}
		}

		public void AddLine(string _line, string _speakerTag, bool _instant, bool _preview, bool _radio, SpeechBubble.TextSpeed _textSpeed)
		{
			foreach (var canvas in canvases) // all the canvases have the same bubbles
			{
				// Non-current canvases always get the line instantly; only the current canvas uses
				// the caller's _instant.
				bool _instantOverRide = canvas == currentCanvas ? _instant : true;
				canvas.AddLine(_line, _speakerTag, _instantOverRide, _preview, _radio, _textSpeed);
			}
		}

		public void AddStageDirection(string _line, string _speakerTag, bool _center = false)
		{
			foreach (var canvas in canvases)
			{
				canvas.AddStageDirection(_line, _speakerTag, _center);
			}
		}

		public void ClearAllSpeechBubbles()
		{
			foreach (var canvas in canvases)
			{
				canvas.ClearAllSpeechBubbles();
			}
		}

		public void ClearChoices()
		{
			foreach (var canvas in canvases)
			{
				canvas.ClearChoices();
			}
		}

		/// <summary>
		/// Destroys each child canvas before destroying itself.
		/// </summary>
		public void DestroyCanvas()
		{
			foreach (var canvas in canvases)
			{
				canvas.DestroyCanvas();
			}
			gameObject.SetActive(false);
			UnityEngine.Object.Destroy(gameObject);
		}

		public void RemoveLatestBubble()
		{
			foreach (var canvas in canvases)
			{
				canvas.RemoveLatestBubble();
			}
		}

		public void ResetScroll()
		{
			foreach (var canvas in canvases)
			{
				canvas.ResetScroll();
			}
		}

		public void RewindToCount(int _count)
		{
			foreach (var canvas in canvases)
			{
				canvas.RewindToCount(_count);
			}
		}

		public void ShowClickPrompt(bool _show)
		{
			foreach (var canvas in canvases)
			{
				canvas.ShowClickPrompt(_show);
			}
		}

		public void UpdateScrolling()
		{
			foreach (var canvas in canvases)
			{
				canvas.UpdateScrolling();
			}
		}

		/// <summary>
		/// Checks only the current canvas's tag map.
		/// </summary>
		public bool ValidSpeakerTag(string _tag)
		{
			return currentCanvas.ValidSpeakerTag(_tag);
		}

	}
}
