/*
 * Holds the mission-wide settings for a level folder (background scene, region, mode flags,
 * generator links, title, description and workshop identifiers) and moves them to and from a
 * "MissionData" block. SaveData always writes the two bools and hands the strings to recorder
 * methods that FileWriter and InMemoryDataBlockStore skip when null. LoadData gives every field a
 * default when its key is missing.
 */
using Wizards.SaveSystem;

namespace Wizards.SaveSystem
{
    /// <summary>
    /// Mission file global data. Only applies from mission.txt.
    /// </summary>
    public struct MissionData : ISaveableComponent
    {
        public string backgroundScene;
        public string missionRegion;
        public bool isProvingGrounds;
        public bool hideOtherLevels;
        
        public string generatedStageID; // so we know where to return in the map.
        public string generatedRecipeName;

        public string title;
        public string description;


        public string workshopID;
        public string workshopFileVersion;

        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.StartBlock("MissionData");
            // Through WriteData a null value is dropped, so an unset scene loads back as an empty
            // string and an unset region as null.
            _writer.WriteData("backgroundScene", backgroundScene);
            _writer.WriteData("missionRegion", missionRegion);
            _writer.WriteData("provingGrounds", isProvingGrounds);
            _writer.WriteData("hideOtherLevels", hideOtherLevels);

			// String fields resolve to the class-constrained WriteNullableData overload, which
			// writes nothing for null.
			_writer.WriteNullableData ("generatedStageID", generatedStageID);
			_writer.WriteNullableData ("generatedRecipeName", generatedRecipeName);

            _writer.WriteNullableData("title", title);
            _writer.WriteNullableData("description", description);
            
            _writer.WriteNullableData("workshopID", workshopID);
            _writer.WriteNullableData("workshopFileVersion", workshopFileVersion);

            _writer.EndBlock();
        }

        public void LoadData( DataBlock _data )
        {
            backgroundScene = _data.GetValueOrDefault("backgroundScene", "");
            missionRegion = _data.GetValueOrDefault("missionRegion", null);
            isProvingGrounds = _data.GetBoolValueOrDefault("provingGrounds", false);
            hideOtherLevels = _data.GetBoolValueOrDefault("hideOtherLevels", false);

            generatedStageID = _data.GetValueOrDefault("generatedStageID", null);
            generatedRecipeName = _data.GetValueOrDefault("generatedRecipeName", null);

            // Files that carry only the older workshopTitle or workshopDescription keys still
            // load; the newer keys win when both exist, and SaveData writes only the new names.
            title = _data.GetValueOrDefault("title", (string)null);
            // backwards compatible with original tag
            if (title == null)
            {
                title = _data.GetValueOrDefault("workshopTitle", null);
            }
            description = _data.GetValueOrDefault("description", (string)null);
            if (description == null)
            {
                description = _data.GetValueOrDefault("workshopDescription", null);
            }

            workshopID = _data.GetValueOrDefault("workshopID", null);
            workshopFileVersion = _data.GetValueOrDefault("workshopFileVersion", null);
        }

        /// <summary>
        /// Left empty: mission data needs no further work once LoadData has run.
        /// </summary>
        public void FinishLoadingData()
        {

        }
    }
}
