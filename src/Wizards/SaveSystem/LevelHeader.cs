/*
 * Holds a saved level's summary (kind, level location, name, description, flags and save time) and
 * moves it to and from a "LevelHeader" block. SaveData writes optional fields only when they
 * differ from their defaults, and LoadData restores those defaults when a key is absent, so an
 * omitted key reads back as its default. Both constructors stamp the current time, set
 * isReplayable to true and isFinaleTemplate to false.
 */
using System;
using Wizards.SaveSystem;

namespace Wizards.SaveSystem
{
    /// <summary>
    /// Header-chunk data for your file. This data is generated as you play, saved at the top of your save file on quitting.
    /// Also, this same data can be shown to the player so they can decide which load file to read.
    /// </summary>
    public struct LevelHeader : ISaveableComponent
    {
        /// <summary>
        /// Level is also what LoadData falls back to when no type can be read from the block.
        /// </summary>
        public enum LevelDataType { Level, TurnState, MoveState }
        public LevelDataType type;

        /// <summary> The current Level file. </summary>
        public LevelFile levelFile;
        
        public string name;
        public string description;
        public bool isReplayable;
        public string recipeName;
        public bool isFinaleTemplate;

        // for saving
        public DateTime time;
        public string abilityUsageString;
        /// <summary>
        /// Null means no return mode was recorded, and SaveData then omits the returnMode key.
        /// </summary>
        public LevelManager.ReturnMode? returnMode;
        
        /// <summary>
        /// Leaves levelFile as LevelFile.none and returnMode null; the other constructor takes both
        /// as arguments.
        /// </summary>
        public LevelHeader( LevelDataType _type, string _name="", string _description="", string _recipeName=null)
        {
            type = _type;
            name = _name;
            description = _description;
            recipeName = _recipeName;
            levelFile = LevelFile.none;
            isReplayable = true;
            isFinaleTemplate = false;

            // for saving
            time = System.DateTime.Now;
            abilityUsageString = null;
            returnMode = null;
        }

        public LevelHeader( LevelDataType _type, string _name, string _description, LevelFile _levelFile, LevelManager.ReturnMode? _returnMode = default(LevelManager.ReturnMode?), string _recipeName=null)
        {
            type = _type;
            name = _name;
            description = _description;
            recipeName = _recipeName;
            levelFile = _levelFile;
            isReplayable = true;
            isFinaleTemplate = false;
            
            // for saving
            time = System.DateTime.Now;
            abilityUsageString = null;
            returnMode = _returnMode;
        }

        public void SaveData(IDataBlockRecorder writer )
        {
            writer.StartBlock("LevelHeader");

            writer.WriteData("type", type);

            // Plain Level headers don't store their level file, so LoadData gives them
            // LevelFile.none.
            if (type != LevelDataType.Level)
            {
                // Stored as folder|filename|type, the form LevelFile.FromSaveDataString splits
                // back apart.
                writer.WriteData("levelFileName", levelFile.GetSaveDataString());
            }

            writer.WriteData("name", name);
            writer.WriteData("description", description);
            if (!isReplayable)
            {
                // Stored inverted so the common replayable case writes nothing; LoadData negates
                // the flag back.
                writer.WriteData("notReplayable", true);
            }
            if (!string.IsNullOrEmpty(recipeName))
            {
                writer.WriteData("recipe", recipeName);
            }
            if (isFinaleTemplate)
            {
                writer.WriteData("finaleTemplate", true);
            }
            if (abilityUsageString != null)
            {
                writer.WriteData("abilityUsed", abilityUsageString);
            }
            if (returnMode != null)
            {
                writer.WriteData("returnMode", returnMode.Value);
            }
            // Saved as a UTC file-time long; LoadData converts it back and shifts it to local
            // time, so the stored value is independent of time zone.
            writer.WriteData("timestamp", time.ToFileTimeUtc());
            
            writer.EndBlock();
        }

        public void LoadData( DataBlock data )
        {
            // Type has to come first: some object's LoadData methods may require the player to be set up.
            LevelDataType? _parsedLevelDataType = data.GetNullableEnumValue<LevelDataType>("type");
            // When no type comes back, the error is logged and the header is treated as Level.
            if (_parsedLevelDataType != null)
            {
                type = _parsedLevelDataType.Value;
            }
            else
            {
                Dev.LogError("LevelHeader", "Unable to load level data type, using default");
                type = LevelDataType.Level;
            }


            // Level is loaded near the beginning.
            if (data.ContainsKey("levelFileName"))
            {
                levelFile = LevelFile.FromSaveDataString(data["levelFileName"].value);
            }
            else
            {
                levelFile = LevelFile.none;
            }

            name = data.GetValueOrDefault("name", "");
            description = data.GetValueOrDefault("description", "");
            isReplayable = !data.GetBoolValueOrDefault("notReplayable", false);
            recipeName = data.GetValueOrDefault("recipe", (string)null);
            isFinaleTemplate = data.GetBoolValueOrDefault("finaleTemplate", false);
            abilityUsageString = data.GetValueOrDefault("abilityUsed", null);
            returnMode = data.GetNullableEnumValue<LevelManager.ReturnMode>("returnMode");

            // Read with no fallback, unlike the other keys, so the block must contain it; SaveData
            // always writes it.
            time = DateTime.FromFileTimeUtc( data["timestamp"].valueAsLong ).ToLocalTime();
        }

        /// <summary>
        /// Left empty: the header needs no further work once LoadData has run.
        /// </summary>
        public void FinishLoadingData()
        {
        }
    }
}
