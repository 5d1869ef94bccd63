/*
 * A UI element that can appear over time through a coroutine, appear instantly, or disappear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.UI
{
    public interface IAppearanceRoutine
    {
        public IEnumerator AppearanceRoutine();
        public void AppearInstant();
        public void Disappear();
    }
}
