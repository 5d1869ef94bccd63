namespace Wizards.SaveSystem {
    /// <summary>
    /// Options which are to be saved in the app main settings file <see cref="Wizards.AppSettings.Instance" />
    /// </summary>
    public abstract class SaveOptionsBehaviour : NamedSaveBehaviour {
        /// <summary>
        /// Reports whether these options are local; the meaning of each value lives with the code
        /// that reads the flag.
        /// </summary>
        public abstract bool LocalOptions { get; }
    }
}
