using System.Collections;
using UnityEngine;


/// <summary>
/// Lets a time-sliced coroutine yield a timer instance to give up the frame only once its work
/// budget, measured in real seconds, has run out.
/// </summary>
public class CoroutineTimer
{
	float workTime;
	float nextBreak;
	public CoroutineTimer(float _workTime)
	{
		workTime = _workTime;
		StartTimer();
	}

	void StartTimer()
	{
		// Real time is used so time scale and pausing do not change the budget.
		nextBreak = Time.realtimeSinceStartup + workTime;
	}

	bool Break()
	{
		// Strictly greater, so a zero budget still allows the work done up to the first check.
		if (Time.realtimeSinceStartup > nextBreak)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Wraps a routine so nested IEnumerators run inline and a yielded CoroutineTimer only costs a
	/// frame when its budget is spent. The body runs once before the first MoveNext, when Current
	/// is null, so the wrapped routine starts a frame late.
	/// </summary>
	public static IEnumerator TimedCoroutine(IEnumerator _routine)
	{
		do
		{
			if (_routine.Current is Coroutine)
			{
				// A Unity Coroutine is passed straight through so the scheduler waits on it.
				yield return _routine.Current; // this is a coroutine, instant resume
			}

			else if (_routine.Current is IEnumerator) // Check for child coroutines
			{
				// Children are wrapped too, so timers yielded inside them are honoured the same
				// way.
				IEnumerator _child = TimedCoroutine((IEnumerator)_routine.Current);

				while (_child.MoveNext()) // Pause this coroutine until child coroutine is finished
				{
					// this coroutine is now stopped to allow child to run. Do NOT add any code here
					yield return _child.Current;
				}
			}
			else
			{
				CoroutineTimer _timer = _routine.Current as CoroutineTimer;
				// Any other yielded value, including null or a wait object, is turned into a
				// one-frame wait.
				if (_timer == null) // Resume enumeration next frame
				{
					yield return null;

				}
				else if (_timer.Break()) // We have a break time so break, resume next frame
				{
					yield return null;
					// The budget restarts only after the frame break; while time remains the loop
					// continues in the same frame.
					_timer.StartTimer();
				}
			}
		} while (_routine.MoveNext());
	}
}
