using UnityEngine;

namespace Wizards.SaveSystem {
    /// <summary>
    /// A save behaviour which makes no sense in multiple instances of itself (i.e. in the Options menu end screen stats)
    /// SaveName should correspond to a unique name in save file
    /// </summary>
    public abstract class SingletonSaveBehaviour : AbstractSaveBehaviour, ISaveableComponent {
        /// <summary>
        /// Chooses which saves this block belongs to: level only, turn state only, or both.
        /// </summary>
        public enum SaveModes {
            LevelOnly,
            TurnStateOnly,
            LevelAndTurnState
        }

        public abstract string SaveName { get; }
        public abstract SaveModes SaveMode { get; }

        /// <summary>
        /// Prefixing with "config:" keeps these block names apart from others, so SaveName only
        /// needs to be unique among singleton behaviours.
        /// </summary>
        protected override string BlockName => $"config:{SaveName}";

        public virtual void SaveData(IDataBlockRecorder writer) {
            // Writes the save mode as a comment only; the base LoadData reads nothing, so
            // overrides that call base keep this comment first in the block.
            writer.WriteComment(SaveMode.ToString());
        }

        public virtual void LoadData(DataBlock data) {
        }

        public virtual void FinishLoadingData() {
        }
    }
}
