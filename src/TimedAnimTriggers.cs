/*
 * Fires the same Animator trigger on a sequence of animators, each after its own delay counted
 * from the previous firing. animControllers and delays are read at the same index, and
 * delays.Count decides when the run ends. Update arms the first delay, optionally waiting for a
 * running conversation. Each completed timer fires the current animator, advances index and rearms
 * with the next delay, or stops after the last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TimedAnimTriggers : MonoBehaviour
{
	public List<Animator> animControllers;
	[FormerlySerializedAs("times")]
	public List<float> delays;
	public string trigger;

	public ManualTimer timer = new ManualTimer();
	public int index;
	public bool waitForConversation;
	private float timeStarted;
	private bool everStarted;

	// Start is called before the first frame update
	protected void Start()
	{

	}

	// Update is called once per frame
	protected void Update()
	{
		// everStarted lets this first-delay setup run only once per component.
		if (!everStarted && !timer.started)
		{
			if (!waitForConversation || Managers.Conversation.ConvoRunning())
			{
				timer.SetAndStart(delays[index]);
				Dev.Log("TriggerTiming", "setting first timer for", delays[index]);
				timeStarted = Time.realtimeSinceStartup;
				everStarted = true;
			}
		}

		if (timer.Complete)
		{
			Dev.Log("TriggerTiming", "time is", Time.realtimeSinceStartup - timeStarted, "firing", animControllers[index]);
			animControllers[index].SetTrigger(trigger);
			index++;
			if ( index < delays.Count)
			{
				timer.SetAndStart(delays[index]);
				Dev.Log("TriggerTiming", "setting timer for", delays[index]);
			}
			else
			{
				timer.Stop();
				Dev.Log("TriggerTiming", "stopping");
			}
		}
	}
}
