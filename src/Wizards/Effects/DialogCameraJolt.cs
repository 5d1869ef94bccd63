/*
 * Jolts the camera upward again and again while enabled. Before each jolt it waits a random delay
 * between minDelay and maxDelay. The isRunning flag stops Update from starting a second wait while
 * one is pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Effects
{
    public class DialogCameraJolt : MonoBehaviour
    {
		[Header ("Jolt Interval")]
        public float		minDelay;
        public float		maxDelay;

		[Header ("Jolt size")]
		public float		magnitude;
		public float		duration;

        private bool		isRunning;

        private void OnDisable()
        {
            // Unity stops the coroutine on deactivation; clear the flag so Update can start it again.
            StopAllCoroutines();
            isRunning = false;
        }

        private void Update()
        {
            // Once a jolt fires the flag clears, so the following frame starts the next random
            // wait.
            if (!isRunning) {
                StartCoroutine(ShakeDelayRoutine());
            }
        }

        private IEnumerator ShakeDelayRoutine()
        {
            isRunning = true;
            yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
            Managers.Camera.ScreenJolt(Vector3.up, magnitude, duration);
            isRunning = false;
        }
    }
}
