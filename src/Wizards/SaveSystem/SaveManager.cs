/*
 * Saves and restores game state as block-structured text files in the persistent data folder.
 * RecordLevelData writes a level as a header, a "Configuration" section for singletons, a "Static"
 * section (full saves only) and a "NonStatic" section; LoadLevelData reads such a file back,
 * creating prefab copies from saveablesMap by name and calling FinishLoading only after every
 * block is read. Undo history lives on disk as numbered turn-state and move-state files, tracked
 * by turnStateCount, currentTurnState and moveStateCount, with saveStates holding their headers.
 * Awake must run first, because it builds the prefab lookup and sets the static file paths that
 * the static helpers also use. Named manager data (options, ratings, progress, map, checkpoints)
 * goes through SaveNamedSaveBehaviours, which keeps a .bak copy and carries over blocks that were
 * not rewritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.LevelBuilding;
using Wizards.Music;
using Wizards.People;
using Wizards.Perks;
using Wizards.Stages;
using Wizards.Interactive;

namespace Wizards.SaveSystem
{
	/// <summary>
	/// Awake assigns the static path fields, so static helpers such as FindTurnStateCount and
	/// SaveNamedData only build correct paths after an instance has run Awake.
	/// </summary>
	public class SaveManager : MonoBehaviour	
	{
		/// <summary>
		/// Prefab templates set in the inspector. Awake indexes them by prefabName into
		/// saveablesMap, which every load uses to turn a "prefab:Name" block back into an object.
		/// FormerlySerializedAs keeps data that was serialized under the old field name.
		/// </summary>
		[FormerlySerializedAs("prefabList")] public List<PrefabSaveBehaviour> saveablesList = new List<PrefabSaveBehaviour>();

		/// <summary>
		/// Composite format with the index in {0}: index 2 gives "…Turn state 2.gsf". Every
		/// turn-state read, write and delete builds its name from this, and LoadSaveState matches
		/// files by comparing against it.
		/// </summary>
		private static string turnStateFileFormat;
		private static string moveStateFileFormat;

		/// <summary>
		/// Number of turn files treated as live, indices 0 to count-1. Only DeleteNewerTurnStates
		/// sets it, to currentTurnState + 1. RefreshSaveStates lists exactly this many.
		/// </summary>
		private int turnStateCount;
		/// <summary>
		/// Index of the latest or currently loaded turn file; -1 means none. SaveTurnState
		/// increments it before writing, so the first save of a session writes index 0.
		/// </summary>
		private int currentTurnState;
		/// <summary>
		/// Number of move files, indices 0 to count-1. The next SaveMoveState writes at this index,
		/// and undo loads index count-1.
		/// </summary>
		private int moveStateCount;

		/// <summary>
		/// Non-null only between SavePreviewState and the next ClearPreview; PreviewStateExists
		/// tests exactly this.
		/// </summary>
		private InMemoryDataBlockStore previewData;

		/// <summary>
		/// Per-stage perk files are read from the streaming assets folder, not from the user save
		/// directory.
		/// </summary>
		private string perkProgressFolder {get {return Application.streamingAssetsPath + "/PerkProgress/"; } }

		private string mapProgressFolder {get {return Application.streamingAssetsPath + "/MapProgress/"; } }

		public static string saveDirectory {get; private set;}
		public static string optionsFile {get; private set;}
		public static string localOptionsFile {get; private set;}
		public static string progressFile {get; private set; }

		public static string permanentProgressFile {get; private set; }
		public static string mapFile {get; private set; }

		public static string creditsMapFile {get; private set; }

		public static string eventLogFile {get; private set; }
		
		public Dictionary<string, PrefabSaveBehaviour> saveablesMap {get; private set; }

		/// <summary>
		/// Number of move undos currently available.
		/// </summary>
		public int RewindCount {get{return moveStateCount; } }

		public string screenshotDirectory {get; private set; }

		public List<LevelMeta> saveStates {get; private set;} //This used to be a queue, but it needed to show more than the next queued loadState, so it's now a list and has cascading deletes. 118723

		/// <summary>
		/// Static, so it is shared by every SaveManager. It is set by AssignInstanceIDs on each
		/// level save and advanced by GetNextInstanceID.
		/// </summary>
		private static int lastInstanceID;

	    public bool inLevelEditor {get; private set;} //identifies when the loaded level was saved from the Editor

		/// <summary>
		/// Set at the start of LoadLevelData and left set afterwards, so loaded objects can check
		/// during Load whether a turn-state file is being read.
		/// </summary>
		public bool loadingTurnStateOnly {get; private set;}

		/// <summary>
		/// Set at the start of RecordLevelData, so saveables can check it while writing.
		/// </summary>
		public bool savingTurnState {get; private set; }

		/// <summary>
		/// True only while the in-memory preview is being recorded or reapplied.
		/// </summary>
		public bool isPreview {get; private set;}

		private void Awake()
		{
			// persistentDataPath is Unity's writable per-user folder, so saves survive game
			// updates.
			saveDirectory = Application.persistentDataPath + "/SaveData/";

			if(Managers.Debug.DevModeInEditor())
			{
				// Dev mode in the editor writes under a separate Dev subfolder, so development
				// saves do not mix with normal ones.
				saveDirectory += "Dev/";
			}
			screenshotDirectory = Application.persistentDataPath + "/Screenshots/";

			missionCheckpointDirectory = saveDirectory + "/MissionCheckpoints/";

			turnStateFileFormat = saveDirectory + "Turn state {0}.gsf";
			moveStateFileFormat = saveDirectory + "Move state {0}.gsf";

			optionsFile = saveDirectory + "Options.txt";
			localOptionsFile = saveDirectory + "Options.local";
			progressFile = saveDirectory + "Progress.txt";
			permanentProgressFile = saveDirectory + "UnlockProgress.txt";
			ratingsFile = saveDirectory + "Ratings.txt";
			mapFile = saveDirectory + "MapData.txt";
			creditsMapFile = saveDirectory + "CreditsChoices.txt";
			eventLogFile = saveDirectory + "EventLog.txt";

			// Only the main save folder is created here; the checkpoint folder is created when a
			// checkpoint is first saved.
			FileTools.CreateFolder(saveDirectory);

			saveablesMap = new Dictionary<string, PrefabSaveBehaviour>();

			foreach(var prefab in saveablesList)
			{
				// The first prefab with a given name wins; later duplicates are logged and left
				// out of the map, so files naming that prefab load the first one.
				if(saveablesMap.ContainsKey(prefab.prefabName))
				{
					Dev.Log("Error", "Duplicate prefab name:", prefab.prefabName, " Prefabs with this name may not be saved/loaded correctly!");
				}
				else
				{
					saveablesMap.Add(prefab.prefabName, prefab);
				}
			}

			// Counters start empty even if turn and move files from an earlier session are still
			// on disk; LoadPreviousSession and ShouldLoadPreviousTurnState scan the disk for those
			// instead.
			turnStateCount = 0;
			currentTurnState = -1;
			moveStateCount = 0;
			saveStates = new List<LevelMeta>();

			inLevelEditor = false;

			previewData = null;

			isPreview = false;
		}

		private void Start() //Not in Awake, since we have to wait for Manager creation.
		{
			ClearPreview();
			// Only load options/progress files for in-game, not in builds with just the bootstrapper scene.
			// Managers can be null in Editor runs, so check for the gateway stage too.
			bool shouldCreateSaveData = Managers.Stage != null && Managers.Stage.loadedStageType != StageType.Bootstrap && Managers.Stage.loadedStageType != StageType.MainMenu;

			// Defaults are written only in gameplay stages. In the bootstrap or main menu a
			// missing file stays missing until a real stage starts. LoadOptionsData returns false
			// if either options file is missing, and then both files are rewritten.
			if(!LoadOptionsData() && shouldCreateSaveData)
			{
				//First boot, write defaults.
				SaveOptionsData();
			}

			if(!LoadRatingsData() && shouldCreateSaveData)
			{
				SaveRatingsData();
			}
			if(!LoadProgressData())
			{
				//No save data
				Managers.Progress.SetVersion();
				// The version is stamped by SetVersion just before, so a newly written progress
				// file carries the current version.
				if(shouldCreateSaveData)
				{
					SaveProgressData();
				}
				//First boot planned for the bootstrapper just prior to the main menu, but not actually possible in the build
				//Instead, it will happen once the MainMenu is visited for the first time.
				Managers.Stage.SetLoaded();
			}
		}


		/// <summary>
		/// Writes the mission block into the level's mission file. The level folder is created
		/// first so that the write has a destination.
		/// </summary>
		public void SaveMissionData(LevelFile _directory, MissionData _missionData)
		{
			string missionFile = _directory.GetMissionFile();

			LevelFile.CreateFolder(_directory.folder, _directory.levelType);

			using(FileWriter writer = new FileWriter(missionFile))
			{
				_missionData.SaveData(writer);
				writer.NewLine();
			}
		}

		public MissionData LoadMissionData(LevelFile _directory)
		{
			return LoadMissionDataStatic(_directory);
		}

		/// <summary>
		/// Reads the whole file and loads each "MissionData" block into the same object, so a later
		/// block overwrites fields set by an earlier one. If the file or block is missing, a
		/// default MissionData is returned with a warning rather than null.
		/// </summary>
		public static MissionData LoadMissionDataStatic(LevelFile _directory)
		{
			string missionFile = _directory.GetMissionFile();
			MissionData missionData = new MissionData();

			bool loadedData = false;

			if(File.Exists(missionFile))
			{
				using(FileReader reader = new FileReader(missionFile))
				{
					// Read pattern used across this class: DataBlock.CreateFromFileReader consumes
					// a whole block, and any other line is skipped with ReadLine, so the loop
					// always advances.
					while(!reader.endOfFile)
					{
						if(reader.currentBlock.Equals("MissionData"))
						{
							if(loadedData)
							{
								Dev.LogError("SaveManager", "Loaded MissionData twice in file:", missionFile);
							}

							DataBlock data = DataBlock.CreateFromFileReader(reader);
							missionData.LoadData(data);
							loadedData = true;
						}
						else
						{
							reader.ReadLine();
						}
					}
				}
			}

			if(!loadedData)
			{
				Dev.LogWarning("SaveManager", "Unable to load MissionData from file:", missionFile);
			}

			return missionData;
		}

		public void SaveLevelFromEditor(LevelFile _file, string _name, string _description, bool _isReplayable, string _recipeName = null)
		{
			// The flag is raised only for the duration of the save, so RecordLevelData also writes
			// tips for editor saves but not for turn or move states.
			inLevelEditor = true;
			LevelHeader header = new LevelHeader(LevelHeader.LevelDataType.Level, _name, _description);
			header.isReplayable = _isReplayable;
			// The finale flag is written only for template files, and only while the level manager
			// reports a finale template.
			if(_file.levelType == LevelFile.LevelType.Template && Managers.Level.isFinaleTemplate)
			{
				header.isFinaleTemplate = true;
			}
			if(!string.IsNullOrEmpty(_recipeName))
			{
				header.recipeName = _recipeName;
			}
			LevelFile.CreateFolder(_file.folder, _file.levelType);
			SaveLevelData(_file.FullName, false, header);
			inLevelEditor = false;
		}

		//Sets up the entire level, loading the building and the level objects.
		public LevelHeader LoadLevel(LevelFile _file)
		{
		    // Reset before loading. LoadLevelData sets it to true again if it skips blocks for
		    // unknown prefabs, so the editor knows the file no longer matches what is in the
		    // scene.
		    Managers.LevelEditor.anythingChanged = false; //reset anythingChanged
			//load the building if we are switching between levels, or restarting from a template
			if(_file.levelType == LevelFile.LevelType.Template)
			{
				//Always clear the building for templates:
				Managers.Level.DestroyBuildingContents();
			}
			else if(_file.folder != Managers.Level.currentBuildingFolder)
			{
				//Load the building
				LoadBuildingData(_file.folder, _file.levelType);
			}

			// Developer-only prefabs are dropped from player-made and workshop levels but kept for
			// every other level type.
			bool ignoreDevOnlyPrefabs = _file.levelType == LevelFile.LevelType.PlayerMade || _file.levelType == LevelFile.LevelType.Workshop;

			//Load the level
			LevelHeader header = LoadLevelData(_file.FullName, false, ignoreDevOnlyPrefabs); //turnStateOnly = false
			// Bounds are recalculated after loading because the level contents have just been
			// replaced.
			Managers.Level.CalculateLevelBounds();

			Managers.Instructions.LoadInstructionsForLevel(_file.ShortName);

			return header;
		}
	

		private void SaveLevelData(string _filename, bool _isTurnState, LevelHeader _header)
		{
			using(FileWriter writer = new FileWriter(_filename))
			{
				// The using block disposes the writer after all sections are recorded.
				RecordLevelData(writer, _isTurnState, _header);
			}
		}

		private void RecordLevelData(IDataBlockRecorder writer, bool _isTurnState, LevelHeader _header)
		{
			// The order matters: IDs are assigned before anything is written, so every saved
			// prefab carries a positive instanceID, which ReloadInPlaceLevelData matches objects
			// by.
			savingTurnState = _isTurnState;
			//Find saveable prefabs in the level
			var levelSaveables = new List<PrefabSaveBehaviour>(Managers.Level.GetSaveables());
			var singletons = FindObjectsOfType<SingletonSaveBehaviour>();

			// Sorting gives a stable file layout: non-static before static (false sorts before
			// true), then by prefab name, then by ID. For example, Door #4, Door #9 and Wall #2
			// come first, followed by the statics.
			levelSaveables.Sort(CompareSaveBehaviours);
			// Singletons are sorted by SaveName so the Configuration section has a stable order.
			System.Array.Sort(singletons, (SingletonSaveBehaviour a, SingletonSaveBehaviour b) => a.SaveName.CompareTo(b.SaveName));

			AssignInstanceIDs(levelSaveables);

			//Write level meta-data
			_header.SaveData(writer);

			// Tips are written only for editor saves, which is why LoadLevelData keeps existing
			// tips when it loads a turn state.
			if (inLevelEditor)
			{
				Managers.Tips.SaveData(writer);
			}

			//Write singletons
			writer.StartCommentBlock("Configuration");
			foreach(var singleton in singletons)
			{
				// LevelAndTurnState singletons are written in every save, LevelOnly ones only in
				// full level saves, and TurnStateOnly ones only in turn, move and preview states.
				if(singleton.SaveMode == SingletonSaveBehaviour.SaveModes.LevelAndTurnState || (singleton.SaveMode == SingletonSaveBehaviour.SaveModes.LevelOnly && !_isTurnState) || (singleton.SaveMode == SingletonSaveBehaviour.SaveModes.TurnStateOnly && _isTurnState))
				{
					singleton.Save(writer);
				}
			}
			writer.EndBlock();
			//Write static prefabs:
			if(!_isTurnState)
			{
				// Static prefabs are written only for full level saves. On load, any static prefab
				// found in a turn-state file is destroyed.
				writer.StartCommentBlock("Static");
				foreach(var saveable in levelSaveables)
				{
					if(saveable.isStatic) //static only
					{
						saveable.Save(writer);
					}
				}
				writer.EndBlock();
			}


			//Write non-static prefabs:
			writer.StartCommentBlock("NonStatic");
			// Non-static prefabs are written in every kind of save.
			foreach(var saveable in levelSaveables)
			{
				if(saveable.isStatic == false) //Non-static
				{
					saveable.Save(writer);
				}
			}
			writer.EndBlock();
		}

		private static void AssignInstanceIDs(IEnumerable<PrefabSaveBehaviour> _saveables)
		{
			//Find the maximum instance ID
			int maxID = 0;
			// First pass: find the highest ID already in use. Unassigned IDs (0 or -1) do not
			// raise it.
			foreach(PrefabSaveBehaviour saveable in _saveables)
			{
				maxID = Mathf.Max(maxID, saveable.instanceID);
			}

			maxID++;

			//Assign new ID's to everything that doesn't already have one
			foreach(PrefabSaveBehaviour saveable in _saveables)
			{
				// Anything with an ID of 0 or less gets a fresh one. With existing IDs 3 and 7,
				// maxID becomes 8, the first unassigned prefab gets 8, the next gets 9, and maxID
				// ends at 10.
				if(saveable.instanceID <= 0)
				{
					saveable.instanceID = maxID++;
				}
			}

			lastInstanceID = maxID; //maxID is incremented already in either loop (highest ID used + 1)
		}

		public int GetNextInstanceID()
		{
			// Increments before returning. After AssignInstanceIDs leaves lastInstanceID at 10,
			// the first call returns 11.
			lastInstanceID++;
			return lastInstanceID;
		}

		private static int CompareSaveBehaviours(PrefabSaveBehaviour a, PrefabSaveBehaviour b)
		{
			// Ordering used by RecordLevelData: the static flag first, then prefab name, then
			// instance ID for prefabs with the same name.
			if(a.isStatic == b.isStatic)
			{
				if(a.prefabName.Equals(b.prefabName))
				{
					return a.instanceID.CompareTo(b.instanceID);
				}
				else
				{
					return a.prefabName.CompareTo(b.prefabName);
				}
			}
			else
			{
				return a.isStatic.CompareTo(b.isStatic);
			}
		}

		public LevelHeader ReadLevelHeader(string _filename)
		{
			// Scans the whole file and loads every LevelHeader block into one header, so a later
			// one overwrites an earlier one. LoadLevelMeta stops at the first instead.
			Dev.Log("SaveSystem", "Reading level header:", _filename);

			LevelHeader header = new LevelHeader();

			using(FileReader reader = new FileReader(_filename))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.Equals("LevelHeader"))
					{
						DataBlock headerBlock = DataBlock.CreateFromFileReader(reader);
						header.LoadData(headerBlock);
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			header.FinishLoadingData();

			return header;
		}

		/// <summary>
		/// Replaces the level contents with the contents of the file. Sequence: clear existing
		/// objects, read every block (header, tips, prefab instances, singleton configs), give
		/// unmatched singletons an empty block, then FinishLoading on header, prefabs and
		/// singletons, and finally rebuild the nav mesh.
		/// </summary>
		public LevelHeader LoadLevelData(string _filename, bool _turnStateOnly, bool _ignoreDevOnlyPrefabs = false)
		{

			Dev.Log("AbSwitch", "LoadLevelData");
			// Any preview snapshot is discarded, since it describes the state being replaced.
			ClearPreview();
			loadingTurnStateOnly = _turnStateOnly;

			Dev.Log("SaveSystem", "Loading level data:", _filename);

			// Singletons are indexed by SaveName; the first found wins and duplicates never
			// receive data.
			var singletonsByName = new Dictionary<string, SingletonSaveBehaviour>();
			foreach(var singleton in FindObjectsOfType<SingletonSaveBehaviour>())
			{
				if(singletonsByName.ContainsKey(singleton.SaveName))
				{
					Dev.Log("Error", "Duplicate SingletonSaveBehaviour name, ignoring:", singleton.SaveName);
				}
				else
				{
					singletonsByName.Add(singleton.SaveName, singleton);
				}
			}

			// Records which singletons received a block, so the rest can be given DataBlock.empty
			// after reading.
			var loadedSingletons = new HashSet<SingletonSaveBehaviour>();


			// Tile sprites and level contents are cleared before any new object is created, so
			// objects from the file are not stacked on top of the previous ones.
			Managers.TileSprite.ClearAllTileSprites();
			Managers.Level.DestroyLevelContents(_turnStateOnly);

			// Tips are kept for turn-state loads, because only editor level saves contain a Tips
			// block.
			if (!_turnStateOnly)
			{
				Managers.Tips.ClearLevelTips();
			}

			List<PrefabSaveBehaviour> prefabSaveables = new List<PrefabSaveBehaviour>();
			LevelHeader header = new LevelHeader();

			using(FileReader reader = new FileReader(_filename))
			{
				while(!reader.endOfFile)
				{

				    if (reader.currentBlock.Equals("LevelHeader"))
				    {
				        DataBlock data = DataBlock.CreateFromFileReader(reader);
				        header.LoadData(data);
				    }
				    else if (reader.currentBlock.Equals("Tips"))
				    {
				        TextBlock tipsBlock = TextBlock.CreateFromFileReader(reader);
				        Managers.Tips.LoadTips(tipsBlock.TextLines);
				    }
				    else if (reader.currentBlock.StartsWith("prefab:"))
				    {
				        // For example, "prefab:Door" gives "Door".
				        string prefabName = reader.currentBlock.Substring("prefab:".Length);
				        if (saveablesMap.ContainsKey(prefabName))
				        {
				            PrefabSaveBehaviour saveable =
				                Instantiate(saveablesMap[prefabName]);

				            // The copy is parented under the objects container before Load runs.
				            Managers.Level.SetObjectsContainer(saveable.gameObject);

				            DataBlock data = DataBlock.CreateFromFileReader(reader);
				            saveable.Load(data);

				            //Check if saveable is allowed to be in the file, since we don't write computed data to level or stage files:
				            if (_turnStateOnly && saveable.isStatic)
				            {
				                // By this point the block has already been consumed by Load, so
				                // destroying the object leaves the reader correctly past it.
				                Dev.LogFormat("SaveSystem", "NonStatic prefab \"{0}\" in turn state file: {1}", prefabName,
				                    _filename);
				                Destroy(saveable.gameObject);
				            }
				            else
				            {
				                // Developer-only prefabs are destroyed after their block is read,
				                // so the reader has still advanced past the block.
				                if (saveable.onlyForDevelopers && _ignoreDevOnlyPrefabs)
				                {
				                    Dev.Log("SaveSystem",
				                        "Ignoring developer prefab: " + saveable.prefabName + " in file " + _filename);
				                    Destroy(saveable.gameObject);
				                    continue;
				                }

				                prefabSaveables.Add(saveable);
				                // Appends the ID to the object name, for example "Door(Clone) 12",
				                // so instances can be told apart in the hierarchy.
				                saveable.gameObject.name += " " + saveable.instanceID;
				            }
				            
				        }
				        else
				        {
				            Dev.Log("anythingChanged", "true in saveman");

				            // A prefab that cannot be created means the file and scene differ, so
				            // the editor is told the level changed.
				            Managers.LevelEditor.anythingChanged = true;
				            
				            Dev.Log("Warn", "When loading", _filename, " No prefab with the name:", prefabName,
				                ", skipping block", reader.currentBlock, "in file:", reader.filename, "line",
				                reader.lineNumber);
				            //Skip past this broken chunk
				            string skipBlock = reader.currentBlock;
				            // An unknown block is skipped by reading lines until it and any block
				            // nested in it have closed. A following block with the same name would be
				            // swallowed as well.
				            while (reader.currentBlock == skipBlock || reader.BlockInProgress(skipBlock))
				            {
				                reader.ReadLine();
				            }
				        }
				    }
				    else if (reader.currentBlock.StartsWith("config:"))
				    {
				        // The class name after the prefix selects which scene singleton receives
				        // the block.
				        string className = reader.currentBlock.Substring("config:".Length);
				        if (singletonsByName.ContainsKey(className))
				        {
				            SingletonSaveBehaviour singleton = singletonsByName[className];
				            DataBlock data = DataBlock.CreateFromFileReader(reader);
				            singleton.Load(data);
				            loadedSingletons.Add(singleton);
				        }
				        else
				        {
				            Dev.Log("Error", "No SingletonSaveBehaviour with name:", className, ", skipping block",
				                reader.currentBlock, "in file:", reader.filename, "line", reader.lineNumber);
				            string skipBlock = reader.currentBlock;
				            // Skips the unknown config block and anything nested in it, in the
				            // same way as for unknown prefabs.
				            while (reader.currentBlock == skipBlock || reader.BlockInProgress(skipBlock))
				            {
				                reader.ReadLine();
				            }
				        }
				    }
				    else
				    {
				        reader.ReadLine();
				    }
					
				}
			}

			// Singletons without a block in the file still get a Load call with DataBlock.empty,
			// so each one is loaded exactly once per LoadLevelData.
			foreach(var singleton in singletonsByName.Values)
			{
				if(!loadedSingletons.Contains(singleton))
				{
					//Mostly PlayerController, but this will also handle older level files that didn't differentiate between turn/level only.
					singleton.Load(DataBlock.empty);
				}
			}

			// The header finishes first, then prefabs, and singletons last.
			header.FinishLoadingData();

			//Finish loading on prefabs
			foreach(PrefabSaveBehaviour saveable in prefabSaveables)
			{
				saveable.FinishLoading();
			}

			//Fully load singletons, including references to loaded prefabs
			foreach(var singleton in singletonsByName.Values)
			{
				singleton.FinishLoading();
			}

			Managers.Level.SetFinaleTemplate(header.isFinaleTemplate);

			// Rebuilt because the walkable level geometry may have changed.
			Dev.RebuildNavMesh(true);
			return header;
		}

		//The new "level editor" approach, where saved prefabs are re-loaded into the world in place,
		// overwriting the old ones.  Returns the LevelHeader for the saved data applied.
		public LevelHeader ReloadInPlaceLevelData(IEnumerable<DataBlock> _dataBlocks)
		{
			// Unlike LoadLevelData, existing non-static objects are matched to blocks by
			// instanceID and updated in place. Unmatched blocks create new objects, and objects
			// with no block are destroyed. Static objects are never touched.
			Dev.Log("SaveSystem", "Reloading level data");

			var loadedPrefabs = new HashSet<PrefabSaveBehaviour>();
			var loadableObjects = new Dictionary<int, PrefabSaveBehaviour>();

			//Build a dictionary of instanceIDs of the tiles in the current level.
			var saveables = new List<PrefabSaveBehaviour>();
			// The true argument includes inactive children, so hidden objects can also be matched.
			Managers.Level.levelContainer.GetComponentsInChildren(true, saveables);
			foreach(var saveable in saveables)
			{
				if(saveable.isStatic) //non-level contents are not saved in play mode.
					continue;
				
				// Objects with ID -1 or a duplicate ID are logged and left out of the lookup. They
				// are then neither updated nor destroyed below.
				if(saveable.instanceID == -1)
				{
					Dev.LogError("ReloadInPlace", "Trying to save prefab with -1 instance ID:", saveable.gameObject.name);
				}
				else if(loadableObjects.ContainsKey(saveable.instanceID))
				{
					Dev.LogError("ReloadInPlace", "Trying to save prefab with duplicate instance ID:", saveable.instanceID, "name:", saveable.gameObject.name);
				}
				else
				{
					loadableObjects.Add(saveable.instanceID, saveable);
				}
			}
			saveables.Clear();
			// People are added without the -1 and duplicate checks; Dictionary.Add throws
			// ArgumentException if an ID is already present.
			Managers.Level.peopleContainer.GetComponentsInChildren(true, saveables);
			foreach(var saveable in saveables)
			{
				if(saveable.isStatic)
					continue;

				loadableObjects.Add(saveable.instanceID, saveable);
			}

			//Load the Level Header
			LevelHeader header = new LevelHeader();
			foreach(var block in _dataBlocks)
			{
				if(block.name == "LevelHeader")
				{
					header.LoadData(block);
				}
				//Load serialized prefabs
				else if(block.name.StartsWith("prefab:"))
				{
					// 7 is the length of "prefab:".
					string prefabName = block.name.Substring(7);
					// A missing ID reads as -1, which never matches, so such blocks can only
					// create new objects.
					int instanceID = block.GetIntValueOrDefault("instanceID", -1);

					if(instanceID > 0 && loadableObjects.ContainsKey(instanceID))
					{
						//The saved object is already in the scene, load it into the object directly:
						var loadableObject = loadableObjects[instanceID];
						Dev.Log("SaveSystemTrace", 
							"Found instance", loadableObject.gameObject.name,
							", loading data into existing object"
						);

						// The object is reused only if its prefab name agrees. On a mismatch it is
						// not marked as loaded, so it is destroyed below and no replacement is
						// created for the block.
						if(loadableObject.prefabName == prefabName)
						{
							loadableObject.Load(block);
							loadedPrefabs.Add(loadableObject);
						}
						else
						{
							Dev.LogError("SaveSystem",
								"Found prefab instance", loadableObject.gameObject.name,
								"prefab name:", loadableObject.prefabName,
								"doesn't match file prefab name:", prefabName
							);
						}
					}
					else if(saveablesMap.ContainsKey(prefabName) && !saveablesMap[prefabName].isStatic)
					{
						// Only non-static prefab types are recreated. A static type with no
						// matching object is passed over without a log.
						Dev.Log("SaveSystem", "No Instance with ID:", instanceID, ", recreating:", prefabName);
						//We couldn't find a matching level tile, so we instantiate a new object from the prefab list:
						PrefabSaveBehaviour saveable =
								GameObject.Instantiate(saveablesMap[prefabName]);

						Managers.Level.SetObjectsContainer(saveable.gameObject);

						saveable.Load(block);

						loadedPrefabs.Add(saveable);
						saveable.gameObject.name += " " + saveable.instanceID;
					}
					else if(!saveablesMap.ContainsKey(prefabName))
					{
						Dev.LogError("SaveSystem", "No PrefabSaveBehaviour with name:", prefabName, ", cannot recreate"
							, block.name, "in file:", block.filename);
					}
				}
			}

			//Destroy any tiles that weren't found in the save file
			foreach(var saveable in loadableObjects.Values)
			{
				// Any indexed object that received no block is removed. SetActive(false) hides it
				// at once, while Unity's Destroy only takes effect at the end of the frame.
				if(!loadedPrefabs.Contains(saveable))
				{
					Dev.Log("SaveSystem", "Found prefab:", saveable.instanceID, "not present in save file, destroying");
					saveable.gameObject.SetActive(false);
					GameObject.Destroy(saveable.gameObject);
				}
			}

			//Finish loading
			header.FinishLoadingData();

			// FinishLoading runs only on objects that received a block, both reused and new.
			foreach(var saveable in loadedPrefabs)
			{
				saveable.FinishLoading();
			}

			return header;
		}

		public void LoadAndSaveGameplayStageProgressData(LevelFile _levelFile)
		{
			// Applies unlock data from every level file in the folder, then writes progress once
			// at the end.
			Dev.Log("SaveSystem", "Loading and saving Progress data:", _levelFile);

			//Add in level unlocks by looking at level file
			LevelFile[] logicFiles = LevelFile.GetLevelFiles(_levelFile.folder, _levelFile.levelType);

			foreach(LevelFile levelFile in logicFiles)
			{
				LoadAndApplyUnlockDataFromLevelFile(levelFile);
			}

			SaveProgressData();
		}

		public void LoadAndApplyUnlockDataFromLevelFile(LevelFile _level)
		{
			using(FileReader reader = new FileReader(_level.FullName))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						// Only the config block whose name matches the level manager's SaveName is
						// read; other config blocks are skipped whole.
						if(singletonName == Managers.Level.SaveName)
						{
							List<Unlockable> unlockAtStart = new List<Unlockable>(); //Newly Defeated Stage approach - just assign unlockable names as a list on the config block
							List<CharacterPerk> grantPerksAtStart = new List<CharacterPerk>(); //The grantPerk list option is preserved for backwards compatibility.
							List<CharacterPerk> removePerksAtEnd = new List<CharacterPerk>();
							List<SingleLevelCharacterPerk> singleLevelPerks = new List<SingleLevelCharacterPerk>();
							LoadUnlockDataFromLevelFile(DataBlock.CreateFromFileReader(reader),unlockAtStart,grantPerksAtStart,singleLevelPerks,removePerksAtEnd);
							// Unlocks and perk grants and removals take effect immediately, when
							// the level file is read, not when the level ends.
							unlockAtStart.ForEach((Unlockable u) => {u.unlocked = true;});
							grantPerksAtStart.ForEach((CharacterPerk p) => {Managers.Perks.AcquirePerk(p, false);} );
							removePerksAtEnd.ForEach((CharacterPerk p) => {Managers.Perks.UnacquirePerk(p, false);} );
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					}
					else
					{
						reader.ReadLine();
					}
				}
			}
		}

		public static IEnumerable<CharacterNames> LoadUnlockableCharactersFromStage(LevelFile _levelFile)
		{
			// Results from every level file in the folder are merged, and the HashSet removes
			// repeated names.
			HashSet<CharacterNames> unlockableCharacters = new HashSet<CharacterNames>();
			
			LevelFile[] logicFiles = LevelFile.GetLevelFiles(_levelFile.folder, _levelFile.levelType);
			foreach (LevelFile levelFile in logicFiles)
			{
				unlockableCharacters.UnionWith(LoadUnlockableCharactersFromLevelFile(levelFile));
			}

			return unlockableCharacters;
		}

		public static IEnumerable<CharacterNames> LoadUnlockableCharactersFromLevelFile(LevelFile _level)
		{
			List<CharacterNames> unlockableCharacters = new List<CharacterNames>();
			
			using (FileReader reader = new FileReader(_level.FullName))
			{
				while (!reader.endOfFile)
				{
					if (reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						// The block is looked up by the literal "LevelManager", not
						// Managers.Level.SaveName, so this works from static code.
						if (singletonName == "LevelManager")
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							if (!data.ContainsKey("unlockable"))
							{
								// The first LevelManager block ends the scan, whether or not it
								// lists unlockables.
								break;
							}
							DataList levelUnlockadbleCharacterList = data.FindList("unlockable");

							foreach (string curUnlockableChar in levelUnlockadbleCharacterList)
							{
								// Names that do not parse as CharacterNames are skipped.
								// Enum.TryParse is case-sensitive here and also accepts numeric
								// strings.
								if (System.Enum.TryParse(curUnlockableChar, out CharacterNames character))
								{
									unlockableCharacters.Add(character);
								}
							}
							
							break;
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			return unlockableCharacters;
		}

		public static void LoadUnlockDataFromLevelFile(DataBlock _data,List<Unlockable> unlockAtStart, List<CharacterPerk> grantPerksAtStart,  List<SingleLevelCharacterPerk> singleLevelPerks, List<CharacterPerk> removePerksAtEnd) //Changed to public static to facilitate the credits map.
		{
			// Each output list is cleared even when its key is absent, so callers never see
			// entries left over from an earlier file.
			unlockAtStart.Clear();
			if(_data.ContainsKey("unlockable")) //No "Else" block for backwards compatibility with data that doesn't define.
			{
				foreach (string unlock in _data.FindList("unlockable"))
				{
					Unlockable perk = Managers.Progress.GetUnlockableByName(unlock);
					if(perk != null)
					{
						unlockAtStart.Add(Managers.Progress.GetUnlockableByName(unlock));
					}
					else
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "contains invalid unlockable:", unlock);
					}
				}
			}


			grantPerksAtStart.Clear();
			// "grantPerk" is used if present; "unlockablePerk" is read only when "grantPerk" is
			// absent.
			if(_data.ContainsKey("grantPerk") || _data.ContainsKey("unlockablePerk"))
			{
				// This empty list is only a starting value; one of the two branches below always
				// replaces it.
				DataList perkList = new DataList("grantPerk");
				if (_data.ContainsKey("grantPerk"))
				{
					perkList = _data.FindList("grantPerk");
				}
				else if (_data.ContainsKey("unlockablePerk"))
				{
					perkList = _data.FindList("unlockablePerk");
				}
				foreach (string grantPerk in perkList)
				{
					CharacterPerk perk = Managers.Perks.GetByName(grantPerk);
					if(perk == null)
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "contains invalid progress perk:", grantPerk);
					}
					else if(perk is ProgressPerk)
					{
						// Only ProgressPerk instances may be granted at start; other perk kinds
						// are logged and ignored.
						grantPerksAtStart.Add(perk);
					}
					else
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "wants to grant non-progress perk:", perk.SaveName);
					}
				}
			}



			removePerksAtEnd.Clear();
			if(_data.ContainsKey("removePerk"))
			{
				foreach (string removePerk in _data.FindList("removePerk"))
				{
					CharacterPerk perk = Managers.Perks.GetByName(removePerk);
					if(perk == null)
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "contains invalid removal perk:", removePerk);
					}
					else if(perk is ProgressPerk || perk.grantedInCampaign)
					{
						// Removal accepts progress perks and perks flagged as granted in the
						// campaign.
						removePerksAtEnd.Add(perk);
					}
					else
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "wants to remove non-progress, non-granted perk:", perk.SaveName);
					}
				}
			}


			singleLevelPerks.Clear();
			if(_data.ContainsKey("singleLevelPerk"))
			{
				foreach (string singlelevelPerk in _data.FindList("singleLevelPerk"))
				{
					CharacterPerk perk = Managers.Perks.GetByName(singlelevelPerk);
					if(perk == null)
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "contains invalid single-level perk:", singlelevelPerk);
					}
					else if(perk is SingleLevelCharacterPerk)
					{
						// The perk is added only after the type check, so the cast cannot yield
						// null.
						singleLevelPerks.Add(perk as SingleLevelCharacterPerk);
					}
					else
					{
						Dev.LogWarning("SaveSystem", "Level file", _data.filename, "wants to grant non-single-level perk as single-level:", perk.SaveName);
					}
				}
			}

		}

		public static Dictionary<string, MusicTrackName> LoadLevelMusicData(LevelFile _level)
		{
			// Holds two entries, "music track" and "breach intro track"; missing keys give empty
			// category and name strings.
			Dictionary<string, MusicTrackName> levelMusicTrackNames = new Dictionary<string, MusicTrackName>();

			using(FileReader reader = new FileReader(_level.FullName))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						if(singletonName == "LevelManager")
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							// Uses Dictionary.Add with fixed keys, so a second LevelManager block
							// in the same file would throw ArgumentException.
							levelMusicTrackNames.Add("music track",new MusicTrackName(data.GetValueOrDefault("musicTrackCategory", ""), data.GetValueOrDefault("musicTrackName", "")));
							levelMusicTrackNames.Add("breach intro track",new MusicTrackName(data.GetValueOrDefault("breachIntroTrackCategory", ""), data.GetValueOrDefault("breachIntroTrackName", "")));
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			return levelMusicTrackNames;
		}

		public static string LoadLevelCommentaryData(LevelFile _level)
		{
			// Returns null if the file has no LevelManager block, and an empty string if the block
			// has no commentaryName.
			string commentaryName = null;
			//if there is a commentary field in the level's data, we read it in
			using(FileReader reader = new FileReader(_level.FullName))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						if (singletonName == "LevelManager") //level manager is a singleton, only ever one in the file
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							commentaryName = data.GetValueOrDefault("commentaryName", "");
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					} else
					{
						reader.ReadLine();
					}
				}
			}
			return commentaryName;
		}

		public ConfidenceGoalList LoadLevelConfidenceGoals(LevelFile _levelFile)
		{
			Dev.Log("SaveSystem", "Loading confidence goals from level file:", _levelFile);

			// Every matching config block is passed to goals.LoadData; if none is found, the goals
			// are returned empty.
			ConfidenceGoalList goals = new ConfidenceGoalList();

			//Load goals from level file:
			using(FileReader reader = new FileReader(_levelFile.FullName))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						if(singletonName == Managers.Level.SaveName)
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							goals.LoadData(data);
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			return goals;
		}

		public bool ReadLevelSeamlessMusic(LevelFile _levelFile)
		{
			Dev.Log("SaveSystem", "Loading playMusicSeamless from level file:", _levelFile);

			// Stays false unless a matching config block sets playMusicSeamless.
			bool result = false;

			using(FileReader reader = new FileReader(_levelFile.FullName))
			{
				while(!reader.endOfFile)
				{
					if(reader.currentBlock.StartsWith("config:"))
					{
						string singletonName = reader.currentBlock.Substring("config:".Length);
						if(singletonName == Managers.Level.SaveName)
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							result = data.GetBoolValueOrDefault("playMusicSeamless", false);
						}
						else
						{
							DataBlock.SkipBlock(reader);
						}
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			return result;
		}

		//Same as LoadLevelData, but only loads the saveables, and buildingManager
		public void LoadBuildingData(string _folder, LevelFile.LevelType _type)
		{
			// Builds the shared building from every level file in the folder, keeping only
			// PlaceholderTile prefabs. Character prefabs in those files are recorded on the level
			// manager instead of being kept.
			Dev.Log("SaveSystem", "Loading building data:", _folder);

			LevelFile[] buildingFiles = LevelFile.GetLevelFiles(_folder, _type);

			// The old building is cleared even if the folder has no files.
			Managers.Level.DestroyBuildingContents();

			List<PrefabSaveBehaviour> prefabSaveables = new List<PrefabSaveBehaviour>();

			foreach(LevelFile buildingFile in buildingFiles)
			{
				using(FileReader reader = new FileReader(buildingFile.FullName))
				{
					while(!reader.endOfFile)
					{
						if(reader.currentBlock.StartsWith("prefab:"))
						{
							string prefabName = reader.currentBlock.Substring("prefab:".Length);
							if(saveablesMap.ContainsKey(prefabName))
							{
								PrefabSaveBehaviour saveable = Instantiate(saveablesMap[prefabName]);
							
								Managers.Level.SetBuildingContainer(saveable.gameObject);

								DataBlock data = DataBlock.CreateFromFileReader(reader);
								saveable.Load(data);

								// Only placeholder tiles stay in the building; other prefabs are
								// dropped below.
								if (saveable is PlaceholderTile placeholderTile)
								{
									// A placeholder that also has a GreenZoneTile is hidden and
									// removed rather than kept.
									GreenZoneTile zone = placeholderTile.GetComponent<GreenZoneTile>();
									if (zone != null)
									{
										saveable.gameObject.SetActive(false);
										Destroy(zone.gameObject);
									}
									else
									{
										// A door-controls terminal loses that component and
										// becomes a cover tile.
										DoorControlsTerminal controlsTerminal = placeholderTile.GetComponent<DoorControlsTerminal>();
										if (controlsTerminal != null)
										{
											Destroy(controlsTerminal);
											(saveable as PlaceholderTile).type = TileType.Cover;
										}
									
										prefabSaveables.Add(saveable);
										saveable.gameObject.name += " " + saveable.instanceID;
									}
								}
								else
								{
									// Before the object is thrown away, it is looked up as a
									// character, and a known one is added to the building's
									// character list.
									CharacterNames name = Managers.Characters.GetCharacterName(saveable.GetComponent<Wizard>());
									if (name != CharacterNames.None)
									{
										Managers.Level.AddCharacterToBuilding(name);
									}
									saveable.gameObject.SetActive(false); //Don't run awake on this object.
									Destroy(saveable.gameObject);
								}
							}
							else
							{
								Dev.Log("Warn", "When loading", buildingFile.FullName, "No prefab with the name:", prefabName, ", skipping block", reader.currentBlock, "in file:", reader.filename, "line", reader.lineNumber);
								string skipBlock = reader.currentBlock;
								while(reader.currentBlock == skipBlock || reader.BlockInProgress(skipBlock))
								{
									reader.ReadLine();
								}
							}
						}
						else
						{
							reader.ReadLine();
						}
					}
				}
			}

			foreach(PrefabSaveBehaviour saveable in prefabSaveables)
			{
				saveable.FinishLoading();
			}

			Managers.Level.FinishLoadingBuilding();

			// Cached so that LoadLevel can skip reloading when the next level uses the same
			// folder.
			Managers.Level.currentBuildingFolder = _folder;
		}

		public void SaveTurnState(LevelFile _levelFile)
		{
			Dev.Log("AbSwitch", "SaveTurnState elsewhere");
			ClearPreview();
			// Example: currentTurnState 2 becomes 3, "Turn state 3.gsf" is written,
			// DeleteNewerTurnStates(3) sets turnStateCount to 4 and deletes files 4, 5 and so on,
			// and all move files from the previous turn are removed.
			currentTurnState++;

			LevelHeader header = new LevelHeader(LevelHeader.LevelDataType.TurnState, string.Format("Turn {0}", currentTurnState), "", _levelFile, Managers.Level.returnMode);
			
			string filename = string.Format(turnStateFileFormat, currentTurnState);

			SaveLevelData(filename, true, header);

			DeleteNewerTurnStates(currentTurnState);
			DeleteAllMoveStates();
			// Headers are reread after the files change so saveStates matches the disk.
			RefreshSaveStates();

			//Record the time that this turn was last saved at
			Managers.TotalTime.SetLastSavedTime();
		}

		public void SaveTurnState()
		{
			SaveTurnState(Managers.Level.currentFile);
		}

		public void SavePreviewState()
		{
			//prepare header:
			LevelFile currentFile = Managers.Level.currentFile;
			LevelHeader header = new LevelHeader(LevelHeader.LevelDataType.MoveState, "Preview State", "", currentFile, Managers.Level.returnMode);

			Dev.Log("SaveSystem", "Saving preview state in memory");
			// The snapshot is recorded as a turn state (no static section) into memory instead of
			// a file.
			previewData = new InMemoryDataBlockStore();
			isPreview = true;
			RecordLevelData(previewData, true, header);
			// previewData stays assigned after Dispose, which is what PreviewStateExists checks.
			previewData.Dispose();
			isPreview = false;
		}

		public void LoadPreviewState()
		{
			if(PreviewStateExists())
			{
				Dev.Log("SaveSystem", "Loading preview state from memory");
				isPreview = true;
				// The snapshot is applied in place, so existing objects are updated by instance ID
				// rather than destroyed and recreated.
				ReloadInPlaceLevelData(previewData);
				isPreview = false;
				// Sealed rooms and danger tiles are recalculated because the restored objects may
				// differ from the current ones.
				Managers.Rooms.RecalculateSealedRooms();
				Managers.DangerGrid.ClearDangerousTiles();
			}
			else
			{
				Dev.LogError("SaveSystem", "Tried to load non-existant preview state");
			}
		}

		public bool PreviewStateExists()
		{
			return previewData != null;
		}

		public void ClearPreview()
		{
			if(PreviewStateExists())
			{
				previewData = null;
			}

			// Managers.Turn can be null during early startup, so the turn manager's preview is
			// cleared only when it exists.
			if(Managers.Turn != null)
			{
				Managers.Turn.ClearPreview();
			}
		}

		//Saves a move state for the currentFile.
		public void SaveMoveState(string _description, string _abilityString, LevelFile _levelFile)
        {
            ClearPreview();
			// The count before the increment is the index: with moveStateCount 0, this writes
			// "Move state 0.gsf" and the count becomes 1.
			string fileName = string.Format(moveStateFileFormat, moveStateCount);
			moveStateCount++;

			LevelHeader header = new LevelHeader(LevelHeader.LevelDataType.MoveState, $"Undo Move: {_description}", "", _levelFile, Managers.Level.returnMode);
			header.abilityUsageString = _abilityString;

			SaveLevelData(fileName, true, header);

			RefreshSaveStates();

			// Cleared after the save, so the repeat string from an earlier undo does not carry
			// over to the next move.
			Managers.Turn.repeatAbilityString = null;
		}

		public void SaveMoveState(string _description, string _abilityString = null)
		{
			SaveMoveState(_description, _abilityString, Managers.Level.currentFile);
		}

		public string ReadPreviousAbilityUsageString(int _index)
		{
			// Returns null for indices outside 0 to moveStateCount-1 without touching the disk.
			if(_index >= 0 && _index < moveStateCount)
			{
				string filename = string.Format(moveStateFileFormat, _index);
				LevelHeader header = ReadLevelHeader(filename);
				return header.abilityUsageString;
			}

			return null;
		}

		public void LoadLastMoveState()
		{
			// Example: with 3 move states, file 2 is loaded, then deleted, and the count drops to
			// 2, so the next undo goes one move further back.
			int lastMoveState = moveStateCount - 1;

			if(lastMoveState >= 0)
			{
				string filename = string.Format(moveStateFileFormat, lastMoveState);

				Dev.Log("SaveSystem", "Loading Last Move State:", filename);

				LevelHeader header = LoadLevelData(filename, true, false);

				Managers.Rooms.RecalculateSealedRooms();
				Managers.DangerGrid.ClearDangerousTiles();

				// Deleted after loading, because the loaded file is no longer a step to go back
				// to.
				DeleteLastMoveState();

				RefreshSaveStates();

				//Repeat the ability usages string that was loaded in the save state
                //Make sure repeatAbilityString gets set AFTER saving and loading the level because these things tend to reset the ability state
                Managers.Turn.repeatAbilityString = header.abilityUsageString;
			}
		}

		public void DeleteLastMoveState()
		{
			int lastMoveState = moveStateCount - 1;

			if(lastMoveState >= 0)
			{
				string filename = string.Format(moveStateFileFormat, lastMoveState);

				File.Delete(filename);
				
				moveStateCount--;
			}
		}

		public void DeleteAllMoveStates()
		{
			int foundFile = 0;

			string path = string.Format(moveStateFileFormat, foundFile);

			// Deletes from index 0 upward and stops at the first missing index, so files after a
			// gap stay on disk. The count is reset to 0 either way.
			while(File.Exists(path))
			{
				File.Delete(path);
				foundFile++;
				path = string.Format(moveStateFileFormat, foundFile);
			}
			
			moveStateCount = 0;
		}

		public void DeleteAllTurnStates()
		{
			DeleteAllMoveStates();
			// With -1, DeleteNewerTurnStates sets turnStateCount to 0 and deletes every contiguous
			// turn file from index 0.
			currentTurnState = -1;
			DeleteNewerTurnStates(currentTurnState);
		}

		private void DeleteNewerTurnStates(int current)
		{
			// Example: current 3 gives turnStateCount 4, then files 4, 5 and so on are deleted
			// until the first missing index.
			turnStateCount = current + 1;

			int foundFile = turnStateCount;

			string path = string.Format(turnStateFileFormat, foundFile);

			while(File.Exists(path))
			{
				File.Delete(path);
				foundFile++;
				path = string.Format(turnStateFileFormat, foundFile);
			}
		}

		public bool CanLoadLatestMoveState()
		{
			int lastMoveState = moveStateCount - 1;
			return lastMoveState >= 0;
		}

		public void LoadTurnState()
		{
			// Loads whichever index currentTurnState points at; callers set it first. Move-state
			// counters are not changed here.
			string filename = string.Format(turnStateFileFormat, currentTurnState);

			Dev.Log("SaveSystem", "Loading last turn state:", filename);
			
			LoadLevelData(filename, true, false);

			Managers.Rooms.RecalculateSealedRooms();
			Managers.DangerGrid.ClearDangerousTiles();
		}

		public void LoadPreviousSession()
		{
			Dev.Log("SaveSystem", "Loading previous session");

			DeleteAllMoveStates();
			// Turn files are counted from index 0 up to the first gap: with files 0, 1 and 2, the
			// last one (index 2) is loaded.
			currentTurnState = FindTurnStateCount() - 1;
			
			LoadTurnState();
		}

		public bool ShouldLoadPreviousTurnState()
		{
			// A single turn file is not treated as a saved session; at least two are needed.
			return FindTurnStateCount() > 1; //Multiple turn states indicate a session has been saved
		}

		public string GetLatestSaveFile()
		{
			string path = null;
			
			//Move States:
			if(moveStateCount >= 1)
			{
				// The newest move state is preferred over the current turn state.
				path = string.Format(moveStateFileFormat, moveStateCount - 1);
			}
			else
			{
				path = string.Format(turnStateFileFormat, currentTurnState);
			}

			// Returns null when the computed file is missing, for example when currentTurnState is
			// -1.
			if(File.Exists(path))
			{
				return path;
			}

			return null;
		}

		//Finds a Filename for the most recent save file found
		// - The Latest MoveState or TurnState file.
		private string FindPreviousSessionFile()
		{
			// Finds the last contiguous turn file, then lets the last contiguous move file
			// override it. Returns an empty string if there are none.
			string result = "";
			int foundFile = 0;

			while(File.Exists(string.Format(turnStateFileFormat, foundFile)))
			{
				result = string.Format(turnStateFileFormat, foundFile);
				foundFile++;
			}

			foundFile = 0;
			while(File.Exists(string.Format(moveStateFileFormat, foundFile)))
			{
				result = string.Format(moveStateFileFormat, foundFile);
				foundFile++;
			}
			return result;
		} 

		//Gets the option to return to after the level ends.
		public LevelFile GetPreviousSessionLevel()
		{
			// A level is offered only if its header's return mode is unset or Campaign, or
			// LevelEditor in developer mode; otherwise, or if no file exists, LevelFile.none is
			// returned.
			string result = FindPreviousSessionFile();
			if(File.Exists(result))
			{
				LevelMeta header = LoadLevelMeta(result);
				if(header.header.returnMode == null || header.header.returnMode == LevelManager.ReturnMode.Campaign || (Managers.Debug.DeveloperMode() && header.header.returnMode == LevelManager.ReturnMode.LevelEditor))
				{
					return header.header.levelFile;
				}
			}
			return LevelFile.none;
		}

		public bool PreviousSessionExists()
		{
			LevelFile previousSessionLevel = GetPreviousSessionLevel();
			// True only when the previous session's level has a non-empty folder.
			return previousSessionLevel.folder != "";
		}
		
		private static int FindMoveStateCount()
		{
			int foundFile = 0;

			// Counts contiguous move files from index 0 and stops at the first gap.
			while(File.Exists(string.Format(moveStateFileFormat, foundFile)))
			{
				foundFile++;
			}

			return foundFile;
		}

		private static int FindTurnStateCount()
		{
			int foundFile = 0;

			while(File.Exists(string.Format(turnStateFileFormat, foundFile)))
			{
				foundFile++;
			}

			return foundFile;
		}

		private void RefreshSaveStates()
		{
			// Rebuilt from the files on disk each time: all turn headers in index order, then all
			// move headers. The turn manager then rebuilds its ability usage list from them.
			saveStates.Clear();
			for(int i = 0; i < turnStateCount; i++)
			{
				saveStates.Add(LoadLevelMeta(string.Format(turnStateFileFormat, i)));
			}
			for(int i = 0; i < moveStateCount; i++)
			{
				saveStates.Add(LoadLevelMeta(string.Format(moveStateFileFormat, i)));
			}
			Managers.Turn.RecreateAbilityUsageList();
		}

		//Used by the RewindToStartOfLastTurn ability
		public void LoadStartOfLastWizardTurn()
		{
			Dev.Log("SaveSystem", "Loading start of last wizard turn");

			// The last entry is the newest move state if any exist, otherwise the newest turn
			// state. With no entries, the level restarts.
			if(saveStates.Count >= 1)
			{
				LoadSaveState(saveStates[saveStates.Count-1]);
			}
			else
			{
				Managers.Level.RestartCurrentLevel(false);
			}
		}

		//Used by the last session / preview rewind buttons
		private void LoadSaveState(LevelMeta meta)
		{
			// Finds the index by rebuilding file names and comparing them with meta.filename. A
			// turn state sets currentTurnState and loads it; a move state loads the file and cuts
			// moveStateCount to i+1, so later move files stay on disk but are no longer counted.
			bool foundState = false;

			if(meta.header.type == LevelHeader.LevelDataType.TurnState)
			{
				for(int i = 0; i < turnStateCount && !foundState; i++)
				{
					if(string.Format(turnStateFileFormat, i) == meta.filename)
					{
						currentTurnState = i;
						LoadTurnState();
						foundState = true;
					}
				}
			}
			else //Load MoveState File
			{
				for(int i = 0; i < moveStateCount && !foundState; i++)
				{
					if(string.Format(moveStateFileFormat, i) == meta.filename)
					{
						LoadLevelData(meta.filename, true, false);
						moveStateCount = i + 1;
						foundState = true;
						RefreshSaveStates();
					}
				}
			}

			// The switch to the wizard turn happens only if a file matched; otherwise nothing is
			// loaded.
			if(foundState)
			{
				//We need to switch turns since we didn't update currentstateIndex, and can't undo to the previous state.
				Mode.ChangeToGameModeAndGoToWizardTurn();
			}
		}

		//Loads header data from a given filename
		private LevelMeta LoadLevelMeta(string _filename)
		{
			// Stops at the first LevelHeader block, so it reads only as far as the header.
			LevelHeader header = new LevelHeader();
			bool foundHeader = false;

			using(FileReader reader = new FileReader(_filename))
			{
				while(!reader.endOfFile && !foundHeader)
				{
					if(reader.currentBlock.Equals("LevelHeader"))
					{
						DataBlock headerBlock = DataBlock.CreateFromFileReader(reader);
						header.LoadData(headerBlock);
						foundHeader = true;
					}
					else
					{
						reader.ReadLine();
					}
				}
			}

			header.FinishLoadingData();

			return new LevelMeta(_filename, header);
		}

		public void SaveOptionsData()
		{
			// Options are split by LocalOptions between the shared file and the local file.
			var options = Dev.FindObjectsOfType<SaveOptionsBehaviour>();
			SaveNamedSaveBehaviours(options.Where(s => !s.LocalOptions), optionsFile); //Everything that doesn't want to be local
			SaveNamedSaveBehaviours(options.Where(s => s.LocalOptions), localOptionsFile); //Everything that wants to be local
		}

		public bool LoadOptionsData()
		{
			var options = Dev.FindObjectsOfType<SaveOptionsBehaviour>();
			var first = LoadNamedSaveBehaviours(options.Where(s => !s.LocalOptions), optionsFile); //Everything that doesn't want to be local
			var second = LoadNamedSaveBehaviours(options.Where(s => s.LocalOptions), localOptionsFile); //Everything that wants to be local

			// Both loads run before the check, so both files are read; the result is true only if
			// both exist.
			return first && second;
		}

		// ---BEGIN RATINGS DATA STUFF---
		private static string ratingsFile;

		public void SaveRatingsData()
		{
			// Ratings use their own file, written with defaults in Start on first boot.
			SaveNamedData<SaveRatingsBehaviour>(ratingsFile);
		}

		public bool LoadRatingsData()
		{
			return LoadNamedData<SaveRatingsBehaviour>(ratingsFile);
		}
		// ---END RATINGS DATA STUFF---

		public void SaveProgressData()
		{
			// Progress is split over two files, and each write keeps blocks in the file that were
			// not rewritten.
			SaveNamedData<SaveProgressBehaviour>(progressFile);
			SaveNamedData<PermanentProgressBehaviour>(permanentProgressFile);

			//Record the time that this progress data was last saved at
			Managers.TotalTime.SetLastSavedTime();
		}

		//For saving the total time to the progress file
		public void SaveTotalTimeOnly()
		{
			// Only TotalTimeManager writes a block. SaveNamedSaveBehaviours copies every other
			// block unchanged from the .bak of the existing file.
			Dev.Log("SaveSystem", "Saving total time to progress file, all other data will be copied from old file");
			
			//Save all saveables associated with the progress file,
			// but these will only load their configurations
			// because the progress configuration won't be loaded.
			//Previously loaded values need to be applied automatically
			
			//this has to be on the 2nd larger progress file now, since the old one has no data after copying everything over
			SaveNamedData<TotalTimeManager>(permanentProgressFile);
		}

		public bool LoadProgressData()
		{
			//Try to load ProgressData,
			// But make sure it's the proper version,

			//Far enough back, this used to be a check for if file exists.
			bool progressDataFound = false; //replacement check to preserve mixed availability

			// The flag starts false, so this branch always runs.
			if(!progressDataFound)
			{
				progressDataFound = LoadNamedData<SaveProgressBehaviour>(progressFile); //This will load a progress file from before we transferred the data over
				// An old-format progress file is split into the two files before the permanent
				// file is loaded.
				if(progressDataFound && Managers.Progress.LoadedVersionNeedsFormatUpdate())
				{
					Dev.LogWarning("SaveManager", "Loaded an old progress version before Permanent Progress transfer, Updating file format.");
					UpdateProgressFileFormat();
				}
			}

			bool permanentProgressDataFound = LoadNamedData<PermanentProgressBehaviour>(permanentProgressFile);

			if(progressDataFound)
			{
				// Outdated progress clears both normal and permanent progress and returns false,
				// so Start stamps the version and writes fresh files.
				if(Managers.Progress.LoadedOutdatedVersion())
				{
					Dev.LogWarning("SaveSystem", "Old progress data found, clearing progress. version:", Managers.Progress.loadedVersion);
					ResetPermanentProgressData();
					return false;
				}
				else
				{
					return permanentProgressDataFound;

				}
			}
			else
			{
				return false;
			}
		}

		public void UpdateProgressFileFormat()
		{
			var saveables = Dev.FindObjectsOfType<SaveProgressBehaviour>().Concat<NamedSaveBehaviour>(Dev.FindObjectsOfType<PermanentProgressBehaviour>());

			// Both behaviour kinds are loaded from the old single file, which is then deleted.
			// SaveProgressData writes each kind to its own file.
			if (LoadNamedSaveBehaviours(saveables, progressFile))
			{
				File.Delete(progressFile);
				SaveProgressData();
			}
		}

		/// <summary>
		/// This is to recover from a cleared save or accidentally used Dev Menu Unlocks before finishing the stage in question.
		/// </summary>
		public bool OverwriteDataFromMissionCheckpoint(string _stageID)
        {
			string checkpointFile = MissionCheckpointFileForStageID(_stageID);
			Dev.LogWarning("SaveManager", "Overwriting Campaign Progress with data from a Mission Checkpoint.", checkpointFile, "This should only be dont as part of Mission Select");
			
			// On success, the checkpoint's progress becomes the live progress file.
			if (LoadNamedData<SaveProgressBehaviour>(checkpointFile))
			{
				SaveProgressData();
				return true;
			}
			else //probably missing or corrupt checkpoint file, try to recover
            {
				Dev.LogError("SaveManager", "Failed to load checkpoint file", checkpointFile, "reloading existing progress data");
				// The existing progress is reloaded so state left partly loaded from the
				// checkpoint is replaced.
				LoadProgressData();
				return false;
            }
		}

		public void SaveStageData()
		{
			// Written into progressFile, with the other blocks there carried over from the backup.
			SaveNamedData<StageManager>(progressFile);
		}
		
		public void SavePerksData()
		{
			SaveNamedData<PerkManager>(progressFile);
		}
		
		public bool LoadPerksData()
		{
			return LoadNamedData<PerkManager>(progressFile);
		}

		//All Per-save outfit data:
		// (due to the above level assignment overwriting the outfit)
		public void SaveOutfitData()
		{
			//All Save data on this branch is supposed to be written to the "complete progress" file, even though it's not necessarily dependent on the stage/level at play.
			SaveNamedSaveBehaviours(Dev.FindObjectsOfType<ConfidencePointManager>().Union<NamedSaveBehaviour>(Dev.FindObjectsOfType<CharacterManager>()), permanentProgressFile);
		}

		//NewLocation:PermanentProgressFile
		public bool LoadOutfitData()
		{
			// Union removes repeated references, so a manager that is found twice is loaded only
			// once.
			return LoadNamedSaveBehaviours(Dev.FindObjectsOfType<ConfidencePointManager>().Union<NamedSaveBehaviour>(Dev.FindObjectsOfType<CharacterManager>()), permanentProgressFile);
		}
		
		public void SaveMapData()
		{
			SaveMapData(mapFile);
		}

		public void DeleteMapData()
		{
			File.Delete(mapFile);
		}

		private static string missionCheckpointDirectory;

		public void SaveMapData(string _filename)
		{
			Dev.Log("MapSave", "Saving map data as", _filename);

			// true includes inactive map items and sends duplicate-name messages to the error
			// channel.
			SaveNamedSaveBehaviours(Managers.Map.mapItems.GetComponentsInChildren<SaveMapBehaviour>(true), _filename, true);
		}

		public bool LoadMapData()
		{
			return LoadMapData(mapFile);
		}

		public bool LoadMapData(string _filename)
		{
			// A missing file is only logged; the map is still cleared, and the load then returns
			// false.
			if(!File.Exists(_filename))
			{
				Dev.Log("Mapsave", "Map save file not found " + _filename);
			}
			// When map items are destroyed, we need to use DestroyImmediate to be able to remove the old items and save the new map.
			if(Managers.Map != null)
			{ 
				// Existing map items are removed before the file's data is applied.
				Managers.Map.ClearMapItems();
			}
			else
			{
				Dev.LogError("MapSave", "Cannot load map data, Managers.Map is null");
				return false;
			}
			Dev.Log("MapSave", "Loading map data from", _filename);

			return LoadNamedSaveBehaviours(Managers.Map.mapItems.GetComponentsInChildren<SaveMapBehaviour>(true), _filename, true);
		}

		//Load credits map connections
		public Dictionary<string, int> LoadCreditConnectionCounts()
		{
			// Returns null when the credits file is missing, and otherwise a count of connections
			// per destination.
			if(!File.Exists(creditsMapFile)){ Dev.Log("MapSave", "Credits save file not found: " + creditsMapFile); }
			if(File.Exists(creditsMapFile))
			{
				Dictionary<string, int> toReturn = new Dictionary<string, int>();
				using(FileReader reader = new FileReader(creditsMapFile))
				{

					while (!reader.endOfFile)
					{
						string blockname = reader.currentBlock;
						// Lines outside any block are skipped.
						if (string.IsNullOrEmpty(blockname))
						{
							reader.ReadLine();
							continue;
						}

						DataBlock block = DataBlock.CreateFromFileReader(reader);

						// Connections are read from index 0 up and stop at the first missing
						// index, up to a maximum of 100 per block; an unconnected one (empty
						// destination) is skipped. The result counts how many connections point
						// at each destination map item.
						for (int i = 0; i < 100; i++)
						{
							string connectionName = $"{blockname}Connection{i}destinationMapItem";
							string value = block.GetValueOrDefault(connectionName, null);
							if (value == null)
							{
								break;
							}
							if (value == "")
							{
								continue;
							}

							if (!toReturn.ContainsKey(value))
							{
								toReturn.Add(value, 0);
							}

							// Example: block "Hub" with connection 0 pointing at A, connection 1
							// empty, connection 2 pointing at A, and no connection 3 gives A a
							// count of 2.
							toReturn[value]++;
						}
					}


				}

				return toReturn;
			}

			return null;
		}

		public void SaveMissionCheckpoint(string _stageID)
		{
			// The folder is created before the write, since Awake does not create it.
			FileTools.CreateFolder(missionCheckpointDirectory);

			SaveNamedData<SaveProgressBehaviour>(MissionCheckpointFileForStageID(_stageID));
		}

		private string MissionCheckpointFileForStageID(string _stageID)
		{
			return missionCheckpointDirectory + _stageID + ".txt";
		}

		public bool StageHasMissionCheckpointFile(string _stageID)
		{
			string fileName = MissionCheckpointFileForStageID(_stageID);

			if(File.Exists(MissionCheckpointFileForStageID(_stageID)))
            {
				int completedStages = CheckpointFileCompletedStageCount(_stageID);
				int missionStartIndex = Managers.Stage.stageList.FindMissionStartStageIndex(_stageID);
				// A checkpoint counts only if its completed-stage entries equal the mission's
				// start index; a mission starting at stage index 4 needs exactly 4 entries.
				if(completedStages == missionStartIndex)
                {
					return true;
                }

				Dev.LogError("SaveManager", "Stage", _stageID, "has checkpoint file:", fileName, "but completed stages does NOT match expected count, ignoring file");
            }

			return false;
		}

		public int CheckpointFileCompletedStageCount(string _stageID)
        {
			string fileName = MissionCheckpointFileForStageID(_stageID);

			if (File.Exists(fileName))
            {
				// This counts lines that start with "completedStage[]" after their indent. Each list
				// entry is treated as one completed stage.
				return Dev.LineCountStartingWith(fileName, "completedStage[]");
			}

			return 0;
        }

		// This is now reserved for NG+ and Credit Roll Resets
		public void ResetProgressData()
		{
			//Only reset things in this save file
			foreach(var progressSaveable in FindObjectsOfType<SaveProgressBehaviour>())
			{
				// Resets only the in-memory behaviours; nothing is written to disk here.
				progressSaveable.ResetProgress();
			}

			Managers.Progress.SetVersion();
            
            // The map file is deleted too, so the next map load finds no saved map.
            DeleteMapData();
		}

		// This is now reserved for Credit Roll Resets
		public void ResetPermanentProgressData()
		{
			// A permanent reset also includes the normal progress reset.
			ResetProgressData();

			foreach(var progressSaveable in FindObjectsOfType<PermanentProgressBehaviour>())
			{
				progressSaveable.ClearSaveData();
			}
		}

		//===========================================
		// Static Methods for saving / loading Managers
		//===========================================
		//These are organized kind of awkwardly.  The method that saves / loads the data blocks is named "...Behaviours"

		private static void SaveNamedSaveBehaviours(IEnumerable<NamedSaveBehaviour> _saveables, string _filename, bool _logAsError = false)
		{
			// Sequence: move the existing file to .bak, replacing any older backup; write each
			// saveable ordered by SaveName, skipping repeated names; then copy every block from
			// the backup that was not written. This lets partial saves, such as SaveTotalTimeOnly,
			// keep other data. The .bak file is left in place.
			string channel = _logAsError ? Dev.errorChannel : "SaveSystemTrace"; 

			HashSet<string> savedNames = new HashSet<string>();
			var backup = _filename + ".bak";
			var hasBackup = FileTools.MoveOverwrite(_filename, backup);

			// The ordering makes the file layout stable. OrderBy is evaluated lazily, when the
			// loop below runs.
			_saveables = _saveables.OrderBy(_s => _s.SaveName); //Deterministic save order.

			using(FileWriter writer = new FileWriter(_filename))
			{
				foreach(var saveable in _saveables)
				{
				    // Only the first saveable with a given SaveName is written; later ones are
				    // logged.
				    if (savedNames.Contains(saveable.SaveName))
				    {
				        Dev.Log(channel, "Duplicate SaveName while saving, skipping name:", saveable.SaveName,
				            "attached to", saveable.gameObject.name);
				    }
				    else
				    {
				        savedNames.Add(saveable.SaveName);
				        saveable.Save(writer);
				    }
				}

				//Copy any data from the backup file that didn't get written to the new file.
				if(File.Exists(backup) && hasBackup)
				{
					// Blank blocks and names just written are skipped; any other block is copied
					// unchanged.
					using(FileReader reader = new FileReader(backup))
					{
						while(!reader.endOfFile)
						{
							//Skip anything that has been saved already, either by being blank, or in the savedNames
							if(string.IsNullOrWhiteSpace(reader.currentBlock) || savedNames.Contains(reader.currentBlock))
							{
								reader.ReadLine();
							}
							else //Copy the block to the new file:
							{
								Dev.Log(channel, "Unexpected SaveName", reader.currentBlock, " in file", reader.filename, "Copying to new file");
								reader.CopyBlock(reader.currentBlock, writer);
							}
						}
					}
				}
			}
		}

		private static void SaveNamedData<T>(string _filename, bool _logAsError = false) where T : NamedSaveBehaviour
		{
			SaveNamedSaveBehaviours(FindObjectsOfType<T>(), _filename, _logAsError);
		}

		private static bool LoadNamedSaveBehaviours(IEnumerable<NamedSaveBehaviour> _saveables, string _filename, bool _logAsError = false)
		{
			string channel = _logAsError ? Dev.errorChannel : "SaveSystemTrace";
			if(File.Exists(_filename))
			{
				// Saveables are indexed by SaveName, and the first one wins for each name.
				Dictionary<string, NamedSaveBehaviour> saveablesByName = new Dictionary<string, NamedSaveBehaviour>();
				foreach(var saveable in _saveables)
				{
					if(saveablesByName.ContainsKey(saveable.SaveName))
					{
						Dev.Log(channel, "Duplicate SaveName while loading, skipping name:", saveable.SaveName, "attached to", saveable.gameObject.name);
					}
					else
					{
						saveablesByName.Add(saveable.SaveName, saveable);
					}
				}

				using(FileReader reader = new FileReader(_filename))
				{
					while(!reader.endOfFile)
					{
						string blockName = reader.currentBlock;
						// A block whose name matches a saveable is loaded into it; other lines are
						// skipped, and only named unknown blocks are logged.
						if(saveablesByName.ContainsKey(blockName))
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							saveablesByName[blockName].Load(data);
						}
						else
						{
							if(blockName != "")
							{
								Dev.Log(channel, "No NamedSaveBehaviour with SaveName", blockName, ", skipping");
							}

							reader.ReadLine();
						}
					}
				}

				// FinishLoading is called on every saveable passed in, including ones with no
				// block in the file and duplicates that received no data. When the file is
				// missing, none are called.
				foreach(var saveable in _saveables)
				{
					saveable.FinishLoading();
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		private static bool LoadPerkProgress(PerkManager _perkManager, string _filename)
		{
			if(File.Exists(_filename))
			{
				using(FileReader reader = new FileReader(_filename))
				{
					while(!reader.endOfFile)
					{
						// Only the block named after the perk manager is read, and it is read
						// through LoadPerkProgressData rather than Load.
						if(reader.currentBlock == _perkManager.SaveName)
						{
							DataBlock data = DataBlock.CreateFromFileReader(reader);
							_perkManager.LoadPerkProgressData(data);
						}
						else
						{
							reader.ReadLine();
						}
					}
				}

				// FinishLoading runs whenever the file exists, even if it has no matching block.
				_perkManager.FinishLoading();

				return true;
			}
			else
			{
				return false;
			}
		}

		private static bool LoadNamedData<T>(string _filename, bool _logAsError = false) where T : NamedSaveBehaviour
		{
			return LoadNamedSaveBehaviours(FindObjectsOfType<T>(), _filename, _logAsError);
		}

		//===========================================
		// Stage - Perk Progress
		//===========================================

		// Developer Only
		public void SavePerkProgressForStage()
		{
			// Writes into the streaming assets folder, so this is allowed only in the editor and
			// only in a Perks stage.
			if(!Application.isEditor)
			{
				Dev.LogError("SaveManager", "SavePerkProgressForStage must be run in Unity Editor");
				return;
			}

			if(Managers.Stage.loadedStageType != StageType.Perks)
			{
				Dev.LogError("SaveManager", "SavePerkProgressForStage must be run while in a Perks stage");
				return;
			}

			string filename = PerkProgressFileForStageID(Managers.Stage.currentStage.stageID);

			SaveNamedData<PerkManager>(filename);
		}
		
		public bool LoadPerkProgressForStage(string _stageID)
		{
			//Determine which file we should be loading from
			string path = PerkProgressFileForStageID(_stageID);

			// Returns false when the stage has no perk progress file.
			if(LoadPerkProgress(Managers.Perks, path))
			{
				return true;
			}
			
			Dev.Log("SaveManager", "LoadPerkProgressForStage found no Perk Progress for " + path);
			
			return false;
		}

		public bool StageHasPerkProgressFile(string _stageID)
		{
			return File.Exists(PerkProgressFileForStageID(_stageID));
		}

		private string PerkProgressFileForStageID(string _stageID)
		{
			return perkProgressFolder + _stageID + ".perks";
		}


		//===========================================
		// Stage - Map Progress
		//===========================================

		// Developer Only
		public void SaveMapProgressForStage()
		{
			// Editor-only: saves the current map as the stage's map progress file for later use by
			// CopyMapProgressForStage.
			if(!Application.isEditor)
			{
				Dev.LogError("SaveManager", "SaveMapProgressForStage must be run in Unity Editor");
				return;
			}

			if(Managers.Stage.loadedStageType != StageType.Map && Managers.Stage.loadedStageType != StageType.MapCredits)
			{
				Dev.LogError("SaveManager", "SaveMapProgressForStage must be run while in a Map or MapCredits stage");
				return;
			}

			string filename = MapProgressFileForStageID(Managers.Stage.currentStage.stageID);

			SaveMapData(filename);
		}

		// This is used by Stage Select
		// When we use Stage Select, we use a previously generated map for the stage that was jumped to.
		// The beta westend "basement" skipped checkpoints that introduced new map items like connections, and this avoids creating a mess out of that.
		public bool CopyMapProgressForStage(string _stageID)
		{
			// Copies the stage's map file over the credits map file or the normal map file,
			// depending on stage type; it does not load it. Any exception during the lookup or
			// copy is logged and returns false.
			string progressMapFile = MapProgressFileForStageID(_stageID);

			if(File.Exists(progressMapFile))
			{
				try
				{
					if(Managers.Stage.stageList.GetStageByID(_stageID).Type == StageType.MapCredits)
					{
						File.Copy(progressMapFile, creditsMapFile, true);
					}
					else
					{
						File.Copy(progressMapFile, mapFile, true);
					}
					return true;
				}
				catch(System.Exception e)
				{
					Dev.LogError("SaveManager", "Unable to copy map data:", e.Message);
					return false;
				}
			}
			else
			{
				Dev.Log("SaveManager", "CopyMapProgressForStage found no Map Progress for " + progressMapFile);
			}
			
			return false;
		}

		public bool StageHasMapProgressFile(string _stageID)
		{
			return File.Exists(MapProgressFileForStageID(_stageID));
		}

		private string MapProgressFileForStageID(string _stageID)
		{
			return mapProgressFolder + _stageID + ".mapdata";
		}

		//===========================================
		// Event Log
		//===========================================
		//Writes all events that occurred during this play session to a file, for storage in our version control.
		public void SaveEventLog()
		{
			// Writes the log only when there is something to show; otherwise any old log file is
			// deleted so stale events do not remain.
			if(Managers.Events != null && Managers.Events.AnyLogToShow() )
			{
				using(FileWriter writer = new FileWriter(eventLogFile))
				{
					Managers.Events.WriteLog(writer);
				}
			}
			else
			{
				if(File.Exists(eventLogFile))
				{
					File.Delete(eventLogFile);
				}
			}
		}

		//===========================================
		// Debug
		//===========================================

		void OnGUI()
		{
			// Shows one button per save state in debug list mode.
			if(Mode.SaveList())
			{
				GUILayout.Box("Save Files");
				foreach(LevelMeta meta in saveStates)
				{
					if(GUILayout.Button(meta.ButtonLabel()))
					{
						// Returns right after loading, because LoadSaveState can rebuild
						// saveStates, and continuing the foreach over the changed list would
						// throw.
						LoadSaveState(meta);
						return;
					}
				}
			}
		}
	}
}
