/*
 * Saves state to a recorder, loads it from a data block, then finishes loading in a separate step.
 */
namespace Wizards.SaveSystem
{
    public interface ISaveableComponent
    {
        void SaveData(IDataBlockRecorder _writer);

        void LoadData(DataBlock _data);

        void FinishLoadingData();
    }
}
