using UnityEngine;

namespace Wizards.SaveSystem
{
	/// <summary>
	/// Abstract class to serve as a fallback for when behaviours are unable to interact with
	/// the current level save data.
	/// </summary>
	public abstract class PermanentProgressBehaviour : NamedSaveBehaviour
	{
        /// <summary>
        /// Subclasses must be able to clear their own stored progress.
        /// </summary>
        public abstract void ClearSaveData();
	}
}
