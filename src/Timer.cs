/*
 * Deadline timer that stores an absolute end time in either unscaled real time or scaled game
 * time. TimeRemaining never goes below zero, and Complete is true once the deadline passes.
 */
using UnityEngine;

public struct Timer
{
	private float deadline;
	private bool useRealTime;

	public Timer(bool _useRealTime, float _delay = -1f)
	{
		deadline = -1;
		useRealTime = _useRealTime;
		// A zero or negative delay leaves deadline at -1, so the timer already counts as complete.
		if (_delay > 0)
		{
			SetTimer(_delay);
		}
	}

	public void SetTimer(float _delay)
	{
		if (useRealTime)
		{
			deadline = Time.realtimeSinceStartup + _delay;
		}
		else
		{
			deadline = Time.time + _delay;
		}
	}

	public float TimeRemaining
	{
		get
		{
			float elapsedTime;
			if (useRealTime)
			{
				elapsedTime = deadline - Time.realtimeSinceStartup;
			}
			else
			{
				elapsedTime = deadline - Time.time;
			}
			return Mathf.Max(0, elapsedTime);
		}
	}

	public bool Complete
	{
		get { return TimeRemaining <= 0f; }
	}
}
