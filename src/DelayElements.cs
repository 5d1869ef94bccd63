/*
 * Reveals a list of GameObjects one at a time, each after its own delay, optionally playing a
 * sound at each reveal. Awake hides the elements and starts the first delay. Update reveals the
 * current element when its timer completes and starts the next delay. A MenuSelect press finishes
 * the current delay early, and InstantComplete reveals everything at once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class DelayElements : MonoBehaviour
{
	public List<float> delays;
	public List<GameObject> elements;
	public TextMeshProUGUI readout;

	[FormerlySerializedAs("clickWillSkip")]
	public bool inTitleCard = true;
	/// <summary>
	/// Deactivates every element on awake.
	/// </summary>
	public bool disableAllOnAwake = true;	// Deactivate every element on awake
	/// <summary>
	/// If false, game time is used, so reveals wait while the game is paused.
	/// </summary>
	public bool useRealTime = true;     // If false, use game time and wait for unpausing.

	ManualTimer timer;
	int index = 0;

	public AudioClip optionalSound;

	public bool preventClickToComplete;

	//Returns whether or not the element effecting system is running.
	public bool IsInProgress
	{
		// Stays false once the last element has been revealed and the timer stopped.
		get { return timer.IsRunning(); }
	}

	protected virtual void Awake()
	{
		timer = new ManualTimer(_delay: 0, _realTime: useRealTime);
		if (disableAllOnAwake)
		{
			foreach (GameObject element in elements)
			{
				element.SetActive(false);
			}
		}
		// The first delay starts before the list is padded, so delays must already hold at least
		// one entry.
		timer.SetAndStart(delays[index]);

		// A short delays list is padded with its last value. Example: delays [1, 2] with 4
		// elements becomes [1, 2, 2, 2].
		while (delays.Count < elements.Count)
		{
			delays.Add(delays[delays.Count - 1]);
		}

		if(delays.Count != elements.Count)
        {
			Dev.LogWarning("delays list length doesn't match elements list length, trimming delays list");
        }

		// Extra delays beyond the element count are dropped, so both lists end up the same length.
		while( elements.Count < delays.Count)
        {
			delays.RemoveAt(delays.Count - 1);
        }
	}

	//Complete the current delay sequence instantly.
	public void InstantComplete()
	{
		timer.Stop();
		foreach(GameObject element in elements)
		{
			ActivateElement(element);
		}
		PlaySound();
	}

	void Update()
	{
		if (readout != null && index < delays.Count)
		{
			readout.text = delays[index] + " - " + timer.TimeRemaining();
		}

		// A press only shortens the current delay. The reveal itself happens in the completion
		// check below, on the same frame.
		if (timer.IsRunning() && Managers.Input.ControlDown("MenuSelect") && !preventClickToComplete)
		{
			timer.SetComplete();
		}

		if (timer.Complete && index < delays.Count)
		{
			ActivateElement(elements[index]);
			PlaySound();
			timer.Stop();
			// After the last element, index equals delays.Count, so neither the readout nor the
			// reveal branch runs again.
			index++;
			if (index < delays.Count)
			{
				timer.SetAndStart(delays[index]);
			}
		}
	}


	/// <summary>
	/// Subclasses can override this to reveal elements differently.
	/// </summary>
	protected virtual void ActivateElement(GameObject element)
	{
		element.SetActive(true);
	}

	private void PlaySound()
	{
		if(optionalSound != null)
		{
			Managers.Sound.PlaySound(optionalSound, SoundType.Gameplay);
		}
	}
}
