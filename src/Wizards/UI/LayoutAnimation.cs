/*
 * Animates a layout group's top padding along a configured curve. The component wraps its
 * LayoutGroup in a property adapter on Awake, and Play runs the config's coroutine, which scales
 * curve values by distance over duration after an optional delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace Wizards.UI
{
	public class LayoutAnimation : MonoBehaviour
	{
		[System.Serializable]
		public struct LayoutAnimationConfig
		{
			public string name;
			public AnimationCurve curve;
			public float distance;
			public float duration;
			public float startDelay;

			public bool running { get; private set; }


			public void MoveToStart(LayoutAnimationProperty _prop)
			{
				_prop.value = curve.Evaluate(0f) * distance;
			}


			public IEnumerator AnimateRoutine(LayoutAnimationProperty _prop)
			{
				running = true;
				if (startDelay > 0f) {
					yield return new WaitForSeconds(startDelay);
				}
				// Timer over duration gives 0 up to just under 1; the loop ends before 1, so the
				// last value applied comes from the final frame under duration.
				for (float _timer = 0f; _timer < duration; _timer += Time.deltaTime)
				{
					_prop.value = curve.Evaluate(_timer / duration) * distance;
					yield return null;
				}
				running = false;
			}
		}

		public interface LayoutAnimationProperty
		{
			float value { get; set; }
		}

		public struct TopPaddingProperty : LayoutAnimationProperty
		{
			private readonly LayoutGroup layout;

			public TopPaddingProperty(LayoutGroup _layout)
			{
				layout = _layout;
			}

			public float value {
				get { return layout.padding.top; }
				// Padding is an integer, so values are rounded: 0.5 × 25 = 12.5 becomes 12.
				set { layout.padding.top = Mathf.RoundToInt(value); }
			}
		}

		public LayoutAnimationConfig config;
		private LayoutAnimationProperty property;
		private Coroutine running;


		private void Awake()
		{
			property = new TopPaddingProperty(this.GetComponent<LayoutGroup>());
			running = null;
		}


		public void MoveToStart()
		{
			config.MoveToStart(property);
		}


		public void Play()
		{
			// Stopping the previous run keeps two coroutines from writing the same padding.
			if (running != null) {
				StopCoroutine(running);
			}
			if (gameObject.activeInHierarchy) {
				running = StartCoroutine(config.AnimateRoutine(property));
			} else {
				Dev.LogError("Test", "Start On Enable");
			}
		}
	}
}
