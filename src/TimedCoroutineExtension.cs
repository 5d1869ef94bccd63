using System.Collections;
using UnityEngine;

public static class TimedCoroutineExtension
{
	/// <summary>
	/// Lets any IEnumerator be wrapped through CoroutineTimer.TimedCoroutine using extension-call
	/// syntax.
	/// </summary>
	public static IEnumerator AsTimedCoroutine(this IEnumerator _routine)
	{
		return CoroutineTimer.TimedCoroutine(_routine);
	}
}
