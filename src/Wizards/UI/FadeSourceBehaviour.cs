/*
 * Abstract component base for fade sources; subclasses supply FadeValue.
 */
using UnityEngine;


namespace Wizards.UI
{
	public abstract class FadeSourceBehaviour : MonoBehaviour, IFadeSource
	{
		public abstract float FadeValue { get; }
	}
}
