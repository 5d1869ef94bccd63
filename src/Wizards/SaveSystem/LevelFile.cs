using System.IO;
using System;
using System.Collections.Generic;

namespace Wizards.SaveSystem
{
    /// <summary>
    /// Information telling us where a level file is.
    /// Allows us to move and rename levels easily, and also consolidate operations like finding the next level.
    /// </summary>
    [Serializable]
    public struct LevelFile
    {
        #region // Static Lists and File Management

        /// <summary>
        /// Filenames are kept without this extension; the constructor strips it and FileName adds
        /// it back.
        /// </summary>
        public static readonly string extension = ".lvl";

        public static readonly string missionFileName = "mission.txt";

        private static string gamePrefix
        {
            get { return Path.GetFullPath(UnityEngine.Application.streamingAssetsPath + "/Levels/"); }
        }
        public static string templatePrefix
        {
            get { return Path.GetFullPath(UnityEngine.Application.streamingAssetsPath + "/Templates/"); }
        }
        private static string generatedPrefix
        {
            // Generated and player levels live in the save directory, while official levels and
            // templates live in streaming assets.
            get { return Path.GetFullPath(SaveManager.saveDirectory + "LevelGenerator/"); }
        }
        private static string playerPrefix
        {
            get { return Path.GetFullPath(SaveManager.saveDirectory + "LevelEditor/"); }
        }

        private static string GetPrefix(LevelType _type)
        {
            switch (_type)
            {
                case LevelType.Official: return gamePrefix;
                case LevelType.PlayerMade: return playerPrefix;
                case LevelType.Generated: return generatedPrefix;
                case LevelType.Template: return templatePrefix;
            }
            // Workshop has no folder here, so it gets an empty prefix and paths become relative to
            // it.
            return "";
        }
        #region public static IEnumerable<LevelFile> GetFolders(LevelType _type = LevelType.Official)
        public static IEnumerable<LevelFile> GetFolders(LevelType _type = LevelType.Official)
        {
            // The root folder is created first, so listing an empty level type returns nothing
            // instead of failing.
            FileTools.CreateFolder(GetPrefix(_type));
            return GetFoldersRecursive(GetPrefix(_type));
        }

        private static IEnumerable<LevelFile> GetFoldersRecursive(string _folderPath)
        {
            List<LevelFile> _folders = new List<LevelFile>();

            string[] subFolders = FileTools.GetFolders(_folderPath);

            foreach (string folder in subFolders)
            {
                LevelFile mf = DirectoryFromFullPath(folder);
                // A folder that holds level files counts as a mission and is not searched further;
                // otherwise its subfolders are searched.
                if (mf.GetFirstLevelInFolder() != none)
                {
                    _folders.Add(mf);
                    continue;
                }

                _folders.AddRange(GetFoldersRecursive(folder));
            }
            return _folders;
        }
        #endregion
        #region public static bool FolderExists(string _name, LevelType _type = LevelType.Official)
        public static bool FolderExists(string _name, LevelType _type = LevelType.Official)
        {
            return FileTools.FolderExists(GetPrefix(_type) + _name);
        }
        #endregion
        #region public static void CreateFolder(string _name, LevelType _type = LevelType.Official)
        public static void CreateFolder(string _name, LevelType _type = LevelType.Official)
        {
            FileTools.CreateFolder(GetPrefix(_type) + _name);
        }
        #endregion

        #region Level lists, number order, and replayability
        /// <summary> Returns all levels in a folder, sorted in the order you'd expect. </summary>
        public static LevelFile[] GetLevelFiles(LevelFile _directory)
        {
            return GetLevelFiles(_directory.folder, _directory.levelType);
        }
        #region public static LevelFile[] GetLevelFiles(string _folder, LevelType _type = LevelType.Official)
        public static LevelFile[] GetLevelFiles(string _folder, LevelType _type = LevelType.Official)
        {
            // get all files in the directory and prepare to sort them
            DirectoryInfo _directoryInfo = new DirectoryInfo(GetPrefix(_type) + _folder);
            // Only files with the level extension are listed, so mission.txt is never returned as
            // a level.
            FileInfo[] _fileInfos = _directoryInfo.GetFiles("*" + extension);

            var _levels = Array.ConvertAll(_fileInfos, _file => new LevelFile(_folder, _file.Name, _type));

            // The sort is plain string order, so "10_x" comes before "2_x"; number-prefixed names
            // need leading zeros to sort as numbers.
            Array.Sort(_levels, delegate (LevelFile a, LevelFile b)
            {
                return a.filename.CompareTo(b.filename);
            });
            return _levels;
        }
        #endregion
        public static string GetMissionFile(LevelFile _directory)
        {
            return GetPrefix(_directory.levelType) + _directory.folder + "/" + missionFileName;
        }

        public static bool Exists(string _folder, string _file, LevelType _type = LevelType.Official)
        {
            return new LevelFile(_folder, _file, _type).Exists();
        }
        #endregion


        #region public static LevelFile FromShortName(string _shortName, LevelType _type = LevelType.Official)
        public static LevelFile FromShortName(string _shortName, LevelType _type = LevelType.Official)
        {
            string[] _names = _shortName.Split('/');
            // Only "Folder/Level" works; a nested folder path yields none.
            if (_names.Length != 2)
            {
                return none;
            }
            return new LevelFile(_names[0], _names[1], _type);
        }
        #endregion

        /// <summary> Takes a full folder path (as provided by Directory.GetDirectories) and returns a LevelFile for it, only including a directory (no file).
        /// Returns LevelFile.none if it's not in either documents or streaming assets. </summary>
        #region public static LevelFile DirectoryFromFullPath(string _fullFolderPath)
        public static LevelFile DirectoryFromFullPath(string _fullFolderPath)
        {
            // A path under none of the known prefixes maps to none with a warning.
            if (_fullFolderPath.StartsWith(generatedPrefix))
            {
                return new LevelFile(_fullFolderPath.Remove(0, generatedPrefix.Length), "", LevelType.Generated);
            }
            if (_fullFolderPath.StartsWith(playerPrefix))
            {
                return new LevelFile(_fullFolderPath.Remove(0, playerPrefix.Length), "", LevelType.PlayerMade);
            }
            if (_fullFolderPath.StartsWith(gamePrefix))
            {
                return new LevelFile(_fullFolderPath.Remove(0, gamePrefix.Length), "", LevelType.Official);
            }
            if (_fullFolderPath.StartsWith(templatePrefix))
            {
                return new LevelFile(_fullFolderPath.Remove(0, templatePrefix.Length), "", LevelType.Template);
            }
            Dev.LogWarning("LevelFile", "Could not find mission directory from full path:", _fullFolderPath, "gp:", gamePrefix);
            return none;
        }
        #endregion

        #region public static LevelFile FirstLevelInDirectory(string _directory, LevelType _type = LevelType.Official)
        public static LevelFile FirstLevelInDirectory(string _directory, LevelType _type = LevelType.Official)
        {
            if (FolderExists(_directory, _type))
            {
                LevelFile result = new LevelFile(_directory, "", _type);
                return result.GetFirstLevelInFolder();
            }
            // Throws rather than returning none, unlike most lookups in this type.
            throw new Exception("Level directory doesn't exist: " + _directory);
        }
        #endregion

        #region from/to string
        public static LevelFile FromSaveDataString(string _stageData)
        {
            string[] values = _stageData.Split('|');

            // if a level file is accidentally called a Prefs Path, handle that.
            if (values.Length == 1)
            {
                // splitting by pipe character failed, try splitting by colon. If there's multiple values then use it.
                string[] range_migration = _stageData.Split(':');
                if (range_migration.Length > 1)
                {
                    values = range_migration;
                }
            }

            string folder = values[0];
            string levelFileName;
            if (values.Length > 1)
            {
                levelFileName = values[1];
            }
            else
            {
                levelFileName = "";
            }
            // A third field must be an exact LevelType name, or Enum.Parse throws; without one the
            // type is Official.
            LevelType type = values.Length > 2 ? (LevelType)Enum.Parse(typeof(LevelType), values[2]) : LevelType.Official;
            return new LevelFile(folder, levelFileName, type);
        }
        #endregion
        #endregion


        public static LevelFile Directory(string _folder, LevelType _type = LevelType.Official)
        {
            return new LevelFile(_folder, "", _type);
        }

        public enum LevelType { Official, PlayerMade, Workshop, Generated, Template }
        public string folder;
        public string filename;
        public LevelType levelType;
        
        /// <summary> This is the filename without the full path, including the extension. </summary>
        public string FileName
        {
            // An empty or whitespace filename gives an empty FileName, so a directory-only
            // LevelFile has a FullName ending at the folder.
            get { return string.IsNullOrWhiteSpace(filename) ? "" : filename + extension; }
        }

        /// <summary> Gets the short form of the filename, including the folder, like "MissionName/filename.lvl". </summary>
        public string ShortName
        {
            get { return folder + "/" + FileName; }
        }

        public string DashName
        {
            get { return folder + " - " + FileName; }
        }

        /// <summary> Full path to parent directory including level type folder. </summary>
        public string FullFolderName
        {
            get { return GetPrefix(levelType) + folder + "/"; }
        }

        /// <summary>
        /// The full filename, includes the full path to the file. Use it for reading/writing from save files.
        /// </summary>
        public string FullName
        {
            get { return FullFolderName + FileName; }
        }

        public int LevelNumber { get { return GetLevelNumber(); } }

        public string MetricName
        {
            get
            {
                string metricName = folder + " " + filename;

                int stageIndex = -1;
                Wizards.Stages.LoadableStage loadableStage = Managers.Stage.stageList.FindStageByLevel(this);
                if (loadableStage != null)
                {
                    stageIndex = Managers.Stage.stageList.FindGameplayStageIndex(loadableStage);
                }
                // Stage index 0 and -1 both leave the name without a prefix; index 3 gives "03_"
                // at the front.
                if (stageIndex > 0)
                {
                    metricName = stageIndex.ToString("00") + "_" + metricName;
                }
                metricName = Dev.NormalizeStringNoWhitespace(metricName, true);
                return metricName;
            }
        }

        /// <summary> Checks the folder for a directory separator and provides only the first part. </summary>
        public string SubFolder
        {
            get
            {
                int i = folder.IndexOf(Path.DirectorySeparatorChar);
                // A separator at index 0 also yields an empty string.
                if (i > 0)
                {
                    return folder.Substring(0, i);
                }
                else
                {
                    return "";
                }
            }
        }

        public LevelFile(string _folder, string _filename, LevelType _type = LevelType.Official)
        {
            folder = _folder;
            filename = _filename;
            levelType = _type;

            // IF the level name contians the extension, that means it's been given the full path to a file.
            // Remove the extension.
            if (filename.EndsWith(extension))
            {
                filename = filename.Substring(0, filename.Length - (extension.Length));
            }
            return;
        }

        /// <summary>
        /// Sometimes you get a LevelFile that just doesn't have a folder/name. This is never going to be valid.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(folder) && !string.IsNullOrEmpty(filename);
        }

        /// <summary> Whether this level is an official game level. </summary>
        public bool IsOfficial()
        {
            return IsValid() && levelType == LevelType.Official;
        }

        /// <summary>
        /// Whether this level is procedurally generated - a kind of level that shouldn't be deletable, editable, or replayable.
        /// </summary>
        public bool IsGenerated()
        {
            return IsValid() && levelType == LevelType.Generated;
        }
        /// <summary> Check if this level file exists. </summary>
        public bool Exists()
        {
            return File.Exists(FullName);
        }

        public bool FolderExists()
        {
            return FileTools.FolderExists(FullFolderName);
        }

        /// <summary> Returns whether the file exists and its header marks it as replayable. </summary>
        public bool IsReplayable()
        {
            return Exists() && (Managers.Save.ReadLevelHeader(FullName)).isReplayable;
        }

        #region Level folder navigation
        public LevelFile GetDirectory()
        {
            return new LevelFile(folder, "", levelType);
        }

        /// <summary> Returns the full path name of the mission.txt in this directory. You can then use File functions to read/write from it. </summary>
        public string GetMissionFile()
        {
            return GetMissionFile(this);
        }
        
        /// <summary> The number of the level within its parent Level file. This is determined by file name. </summary>
        public int GetLevelNumber()
        {
            // fetch the integer prefix from the beginning of the filename
            int prefix = Dev.GetIntegerPrefix(filename);
            // A filename with no positive integer prefix falls back to its 1-based position in the
            // sorted folder; if it is not found, the result stays below one.
            if (prefix < 1)
            {
                // if we didn't return a valid number, figure it out the old way - sort all levels, find index that equals this level.
                var levels = GetLevelFiles(folder, levelType);
                for (int i = 0; i < levels.Length; i++)
                {
                    if (levels[i] == this)
                    {
                        prefix = i + 1;
                        break;
                    }
                }
            }

            return prefix;
        }

        /// <summary> Given the directory this level is within, return true if no more levels (replayable or not) exist after this one. </summary>
        public bool IsLastLevelFile()
        {
            LevelFile[] _files = GetLevelFiles(folder, levelType);
            return (_files.Length > 0 && _files[_files.Length - 1] == this);
        }

        /// <summary> Whether there exist no further replayable levels in this sequence after this one. </summary>
        public bool IsLastReplayableLevelFile()
        {
            LevelFile[] _files = GetLevelFiles(folder, levelType);

            bool afterThisLevel = false;
            for (int i = 0; i < _files.Length; i++)
            {
                if (_files[i] == this)
                {
                    // We found this level.
                    afterThisLevel = true;
                }
                else if (afterThisLevel && _files[i].IsReplayable())
                {
                    // A replayable level comes after the current level.
                    return false;
                }
            }
            // No replayable level follows this one.
            return true;
        }

        /// <summary> Returns the level after this one in the folder, or the first level if this is the last one. </summary>
        public LevelFile GetNextLevelFile()
        {
            // The first level is the result when this level is last or not in the folder, so the
            // sequence wraps around.
            LevelFile nextLevel = GetFirstLevelInFolder();

            LevelFile[] _files = GetLevelFiles(folder, levelType);

            for (int i = 0; i < _files.Length; i++)
            {
                int next = i + 1;
                if (_files[i] == this && next < _files.Length)
                {
                    nextLevel = _files[next];
                }
            }
            return nextLevel;
        }

        public LevelFile GetNextReplayableLevelFile()
        {
            // Levels before this one are not checked after the loop; wrapping goes to the first
            // replayable level, which may be none.
            LevelFile firstLevel = GetFirstReplayableLevelInFolder();

            LevelFile[] _files = GetLevelFiles(folder, levelType);

            bool afterThisLevel = false;
            for (int i = 0; i < _files.Length; i++)
            {
                if (_files[i] == this)
                {
                    // We found this level.
                    afterThisLevel = true;
                }
                else if (afterThisLevel && _files[i].IsReplayable())
                {
                    // This is the first valid one after the current *valid* level
                    return _files[i];
                }
            }
            // If we couldn't find a valid level later in the sequence, we're at the end of the sequence.
            // Return the first valid level.
            return firstLevel;
        }

        /// <summary> What position this level occupies in the mission folder (1-indexed) </summary>
        public int GetLevelNumberInMission()
        {
            LevelFile[] _files = LevelFile.GetLevelFiles(this.folder, levelType);
            for (int i = 0; i < _files.Length; i++)
            {
                if (_files[i] == this)
                {
                    return i + 1;
                }
            }
            // -1 means this level is not among the sorted files of its folder.
            return -1;
        }

        /// <summary> How many levels are in this mission folder </summary>
        public int GetNumberOfLevelsInMission()
        {
            return GetLevelFiles(folder, levelType).Length;
        }

        public LevelFile GetFirstLevelInFolder()
        {
            LevelFile[] files = GetLevelFiles(folder, levelType);
            return (files.Length > 0) ? files[0] : none;
        }

        public LevelFile GetFirstReplayableLevelInFolder()
        {
            LevelFile[] _files = GetLevelFiles(folder, levelType);
            for (int i = 0; i < _files.Length; i++)
            {
                if (_files[i].IsReplayable())
                {
                    return _files[i];
                }
            }
            return none;
        }
        #endregion

        #region Save Data Strings
        public string GetSaveDataString()
        {
            // This pipe-separated form is what FromSaveDataString reads back; a folder or filename
            // holding "|" would break it.
            return string.Format("{0}|{1}|{2}", folder, filename, levelType);
        }

        /// <summary>
        /// Directory-only LevelFiles with an empty folder equal none, since equality compares only
        /// the three fields.
        /// </summary>
        public static readonly LevelFile none = new LevelFile("", "", LevelType.Official);

        public string DebugString()
        {
            if (this == none)
            {
                return "<none>";
            }
            else
            {
                return GetSaveDataString();
            }
        }
        #endregion
        #region Operators and inheritance stuff

        public override string ToString()
        {
            return this.FullName;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LevelFile))
            {
                return false;
            }

            LevelFile _that = (LevelFile)obj;
            return (this.folder == _that.folder && this.filename == _that.filename && this.levelType == _that.levelType);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // levelType is not hashed, so files of the same name in different level types
                // share a hash but still compare unequal.
                int hash = -1483765011;
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(folder);
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(filename);
                return hash;
            }
        }

        public static bool operator ==(LevelFile _a, LevelFile _b)
        {
            return _a.Equals(_b);
        }
        public static bool operator !=(LevelFile _a, LevelFile _b)
        {
            return !_a.Equals(_b);
        }
        #endregion
    }
}
