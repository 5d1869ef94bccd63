namespace Wizards.SaveSystem
{
	/// <summary>
	/// Shorthand class for Save Behaviours that have a name shared across all instance, like a 
	/// GameObject with a unique name.
	/// </summary>
    public abstract class NamedSaveBehaviour : AbstractSaveBehaviour
    {
        public abstract string SaveName { get;  }
        /// <summary>
        /// The block name is the shared SaveName, so every instance writes under the same block
        /// name.
        /// </summary>
        protected override string BlockName { get { return SaveName; } }
    }
}
