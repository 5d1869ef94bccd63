using System;
using UnityEngine;

namespace Wizards.SaveSystem {
    /// <summary>
    /// Progress tracked on the kind of level the component exists in
    /// </summary>
    public abstract class SaveProgressBehaviour : NamedSaveBehaviour {
        /// <summary>
        /// Each subclass must clear its own tracked progress here; the base class keeps no state to
        /// reset.
        /// </summary>
        public abstract void ResetProgress();
    }
}
