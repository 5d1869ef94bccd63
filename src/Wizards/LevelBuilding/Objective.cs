using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    // Represents a single component of success for the level. To be successful, ALL objectives must be complete.
    public abstract class Objective : ISaveableComponent
    {
        public abstract string Name { get; }
        virtual public string Description => "";
        /// <summary>
        /// The type name is what gets saved, so renaming an objective class breaks loading of older
        /// saves.
        /// </summary>
        virtual public string SaveName => GetType().Name;

        public abstract bool LevelEditorUI();
        public abstract bool IsObjectiveComplete();

        /// <summary>
        /// Objectives never fail unless a subclass overrides this.
        /// </summary>
        virtual public bool IsObjectiveFailed() { return false; }
        /// <summary>
        /// Called by the owning list when the objective is removed or the list is cleared.
        /// </summary>
        virtual public void OnRemoved() { }

        virtual public void SaveData(IDataBlockRecorder _writer) { }

        virtual public void LoadData(DataBlock _data) { }

        virtual public void FinishLoadingData() { }
    }
}
