using UnityEngine;

namespace Wizards.UI
{
    /// <summary>
    /// <para>
    /// Provides a source for a fade value, for panels to use.
    /// </para>
    /// </summary>
    public interface IFadeSource
    {
        /// <summary>
        /// The current fade value a panel reads each time it is asked.
        /// </summary>
        public float FadeValue { get; }
    }
}
