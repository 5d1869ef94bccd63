/*
 * An IAppearanceRoutine that only waits: its routine pauses for the given number of real-time
 * seconds, ignoring time scale, while its instant-appear and disappear calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.UI
{
    public class AppearanceDelay : IAppearanceRoutine
    {
        float delay;
        public AppearanceDelay(float _delay)
        {
            delay = _delay;
        }

        public IEnumerator AppearanceRoutine()
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        public void AppearInstant()
        {
            return;
        }

        public void Disappear()
        {
            return;
        }
    }
}
