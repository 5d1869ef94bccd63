using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Analytics;
using Wizards.Dialog;
using Wizards.LevelBuilding;
using Wizards.Music;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.UI;

/// <summary>
/// The level being played or edited: its file, the containers its objects live in, its tiles and
/// bounds, and the settings its file carries in the "config:LevelManager" block. It loads a level
/// through the SaveManager, starts play, and moves on when the level is done, as the return mode
/// says.
/// </summary>
public class LevelManager : SingletonSaveBehaviour
{
	/// <summary>
	/// Where play goes once the level is done.
	/// </summary>
	public enum ReturnMode { None, Campaign, Quick, FlashbackSingle, FlashbackLevel, FlashbackMission, LevelEditor, Workshop }

	public enum Developers { Tom, DordevanR, DordevanW, Altalix, Lorveza }

	/// <summary>
	/// A wizard picked on the character select screen in place of one built into the level.
	/// </summary>
	public class CharacterReplacement
	{
		public readonly string prefabName;
		public readonly string replacementPrefabName;

		public CharacterReplacement(string _prefabName, string _replacementPrefabName)
		{
			prefabName = _prefabName;
			replacementPrefabName = _replacementPrefabName;
		}
	}

	/// <summary>
	/// The level the editor opens when it has nothing else: the first level of the first
	/// template folder (outside the Unity editor its Save Custom Copy goes to the player's folder).
	/// </summary>
	public static LevelFile defaultLevel => LevelFile.GetFolders(LevelFile.LevelType.Template).Select(_folder => _folder.GetFirstLevelInFolder()).DefaultIfEmpty(LevelFile.none).First();

	public override string SaveName => "LevelManager";
	public override SaveModes SaveMode => SaveModes.LevelAndTurnState;

	public Transform levelContainer;
	public Transform peopleContainer;
	public Transform buildingContainer;

	public LevelFile currentFile = LevelFile.none;
	public MissionData missionData;
	public ReturnMode returnMode = ReturnMode.None;
	public string currentBuildingFolder = "";

	public TileStorage levelTiles = new TileStorage();
	public TileStorage buildingTiles = new TileStorage();
	public int XMin { get; private set; }
	public int XMax { get; private set; }
	public int ZMin { get; private set; }
	public int ZMax { get; private set; }
	public Bounds LevelBounds { get; private set; }

	public LevelStats stats { get; private set; }
	public AbilityStats abilityStats { get; private set; } = new AbilityStats();

	#region Level file settings
	public LevelObjectiveList objectives = new LevelObjectiveList();
	public ConfidenceGoalList confidenceGoals = new ConfidenceGoalList();
	public List<Unlockable> unlockAtStart = new List<Unlockable>();
	public List<CharacterPerk> grantPerksAtStart = new List<CharacterPerk>();
	public List<CharacterPerk> removePerksAtEnd = new List<CharacterPerk>();
	public List<SingleLevelCharacterPerk> singleLevelPerks = new List<SingleLevelCharacterPerk>();
	public MusicTrackName musicTrackName = MusicTrackName.None;
	public MusicTrackName breachIntroTrackName = MusicTrackName.None;
	public bool playMusicSeamless;
	public string commentaryName;
	public List<Developers> commentaryDevs = new List<Developers>();
	public string dialogName;
	public string conversationStyle;
	public string tilesetName;
	public HashSet<string> tilesetProhibitedTags = new HashSet<string>();
	public bool isFinale;
	public bool isFinaleTemplate { get; private set; }
	public bool disableAutoWall;
	public bool carryOverWizardPositions;
	public bool requireWizardsToEnterRoom;
	public bool ignoreReinforcementDifficulty;
	public bool ignoreActionsDifficulty;
	public int badgeTurnLimit;
	public int badgeTimeLimit;
	public float badgeDefenestrationLimit;
	public CharacterNames initialSelectedWizard = CharacterNames.None;
	public float yAngle { get; private set; }
	public LevelCameraPosition? cameraPosition { get; private set; }
	public LevelCameraPosition? creditsCameraPosition;
	public bool usingCreditsCamera;
	#endregion

	public FinaleDialogManager finaleDialog;
	public List<CharacterReplacement> replacements = new List<CharacterReplacement>();
	public string replacementLevelName = "";
	public List<CharacterNames> LevelWizards { get; private set; } = new List<CharacterNames>();
	public IEnumerable<CharacterNames> BuildingCharacters => buildingCharacters;
	public List<string> NewAbilityNames => Managers.Progress.GetNewAbilityNames(currentFile) ?? new List<string>();

	public bool InFlashback => returnMode == ReturnMode.FlashbackSingle || returnMode == ReturnMode.FlashbackLevel || returnMode == ReturnMode.FlashbackMission;
	public bool InCampaignFlashback => InFlashback && Managers.Stage.stageList.FindStageByLevel(currentFile) != null;
	public bool ObjectivesComplete => objectives.AllObjectivesComplete();
	public bool ObjectivesBlockCommit => objectives.AnyObjectiveBlocksCommit();
	public bool HasFinaleDialog => isFinale && finaleDialog != null;
	public bool CanUnlockAchievement => returnMode != ReturnMode.LevelEditor && returnMode != ReturnMode.Workshop && !currentFile.IsGenerated();

	private HashSet<CharacterNames> buildingCharacters = new HashSet<CharacterNames>();
	private List<CharacterNames> blinkOutOrder = new List<CharacterNames>();
	private string recipeName;
	private bool buildingArtAssigned;
	private bool advancePending;
	private DataBlock roomData = DataBlock.empty;

	protected override void Awake()
	{
		base.Awake();
		levelContainer = levelContainer ?? CreateContainer("Level");
		peopleContainer = peopleContainer ?? CreateContainer("People");
		buildingContainer = buildingContainer ?? CreateContainer("Building");
	}

	private Transform CreateContainer(string _name)
	{
		Transform container = new GameObject(_name).transform;
		container.SetParent(transform);
		return container;
	}

	private void Update()
	{
		if (Mode.Game() && stats != null)
		{
			stats.UpdateTime();
		}
		// The level end menu leaves into the level transition; the next level is loaded then.
		if (advancePending && Mode.LevelTransition())
		{
			advancePending = false;
			AdvanceAfterLevel();
		}
	}

	private void OnDestroy()
	{
		stats?.Dispose();
	}

	#region Loading
	/// <summary>
	/// Loads the level for play. With _resume, the last turn state of the previous session is
	/// loaded over it, to be played with PlayFromTurnState.
	/// </summary>
	public void LoadLevel(LevelFile _file, ReturnMode _returnMode, bool _resume = false)
	{
		Dev.Log("LevelManager", "Loading level:", _file, "return mode:", _returnMode, "resume:", _resume);
		if (_file != currentFile || stats == null)
		{
			stats?.Dispose();
			stats = new LevelStats();
			abilityStats.Reset();
		}
		currentFile = _file;
		returnMode = _returnMode;
		missionData = Managers.Save.LoadMissionData(_file);
		Managers.Events.ClearAllLogs();
		LoadCurrentLevel(false);
		if (_resume)
		{
			Managers.Save.LoadPreviousSession();
		}
	}

	/// <summary>
	/// Reads the current file again. With _reloadBuilding, the building is read again as well, as
	/// after the level editor has changed its materials.
	/// </summary>
	public void LoadCurrentLevel(bool _reloadBuilding)
	{
		if (_reloadBuilding)
		{
			currentBuildingFolder = "";
		}
		LevelHeader header = Managers.Save.LoadLevel(currentFile);
		recipeName = header.recipeName;

		if (!buildingArtAssigned)
		{
			Managers.Art.AssignBuildingArtPrefabs();
			buildingArtAssigned = true;
		}
		Managers.Art.AssignArtPrefabs(string.IsNullOrEmpty(tilesetName) ? Managers.Art.defaultTileset.name : tilesetName, false, tilesetProhibitedTags);
		HideBuildingAroundLevel();

		Managers.Rooms.RegenerateRooms();
		Managers.Rooms.LoadData(roomData);
		Managers.Rooms.RecalculateSealedRooms();
		Managers.DangerGrid.ClearDangerousTiles();
	}

	public LevelHeader LoadLevelForEditor(LevelFile _file)
	{
		if (stats == null)
		{
			stats = new LevelStats();
		}
		currentFile = _file;
		returnMode = ReturnMode.LevelEditor;
		missionData = Managers.Save.LoadMissionData(_file);
		LevelHeader header = Managers.Save.LoadLevel(_file);
		recipeName = header.recipeName;
		return header;
	}

	/// <summary>
	/// Readies a level loaded behind a title card; PlayCurrentLevel starts it once the card is
	/// done.
	/// </summary>
	public void PrepareLevelBehindTitleCard()
	{
		Managers.Camera.ResetCamera();
	}
	#endregion

	#region Play
	/// <summary>
	/// Starts the loaded level from its first turn: the turn states of any earlier attempt are
	/// dropped, the level's unlocks and perks are granted, and the turn manager starts the level.
	/// The intro dialog plays first when the level has one, unless the transition is skipped.
	/// </summary>
	public void PlayCurrentLevel(bool _skipTransition = false)
	{
		Dev.Log("LevelManager", "Playing level:", currentFile);
		ApplyReplacements();
		stats.Reset();
		abilityStats.Reset();
		blinkOutOrder.Clear();
		finaleDialog = null;
		advancePending = false;
		Managers.Turn.gameOver = false; // an earlier attempt's game over (restart)
		Managers.Save.DeleteAllTurnStates();

		if (returnMode == ReturnMode.Campaign)
		{
			unlockAtStart.ForEach(_unlock => _unlock.unlocked = true);
			grantPerksAtStart.ForEach(_perk => Managers.Perks.AcquirePerk(_perk, false));
			Managers.Progress.CurrentLevel = currentFile;
			Managers.Save.SaveProgressData();
		}

		LevelWizards = Lists.RealWizards.Select(_wizard => _wizard.classSO.character).Where(_name => _name != CharacterNames.None).Distinct().ToList();
		Managers.Camera.ResetCamera();
		Managers.Turn.StartOfLevel();

		if (!playMusicSeamless)
		{
			if (breachIntroTrackName != MusicTrackName.None)
			{
				Managers.Music.PlayIntroMusic(currentFile, breachIntroTrackName);
			}
			else
			{
				PlayGameplayMusic(true);
			}
		}

		bool hasDialog = !string.IsNullOrEmpty(dialogName) || Managers.Conversation.LevelHasDialogFile(currentFile);
		if (hasDialog && !_skipTransition)
		{
			if (!string.IsNullOrEmpty(dialogName))
			{
				Managers.Conversation.StartLevelIntroDialog(dialogName, conversationStyle);
			}
			else
			{
				Managers.Conversation.StartLevelIntroDialog(currentFile, conversationStyle);
			}
			Mode.ChangeToDialogue();
		}
		else
		{
			Mode.ChangeToGameMode();
		}
	}

	/// <summary>
	/// Plays on from the turn state that LoadLevel resumed.
	/// </summary>
	public void PlayFromTurnState()
	{
		LevelWizards = Lists.RealWizards.Select(_wizard => _wizard.classSO.character).Where(_name => _name != CharacterNames.None).Distinct().ToList();
		Managers.Camera.ResetCamera();
		Managers.UI.InitializeInstructionsPanel();
		PlayGameplayMusic(true);
		Managers.Control.SelectLastUsedWizard();
		Mode.ChangeToGameModeAndGoToWizardTurn();
	}

	public void RestartCurrentLevel(bool skipTransition = false)
	{
		stats.OnRestart();
		LoadCurrentLevel(false);
		PlayCurrentLevel(skipTransition);
	}

	/// <summary>
	/// Called when the level's intro dialog ends. A breach in the dialog keeps the intro music
	/// until the door is breached.
	/// </summary>
	public void EndLevelDialog(bool _breach)
	{
		if (!_breach && breachIntroTrackName != MusicTrackName.None)
		{
			PlayGameplayMusic(true);
		}
		Mode.ChangeToGameMode();
	}

	public void StartCharacterSelect()
	{
		Managers.InGameMenu.LaunchInMode(MenuMode.missionCharacterSelect);
	}

	public void StartFinaleTurnDialog()
	{
		int knot = finaleDialog.ChooseKnot();
		if (knot != -1)
		{
			Managers.Conversation.StartFinaleTurnDialog(dialogName, conversationStyle, knot);
			Mode.ChangeToDialogue();
		}
	}

	public void PlayGameplayMusic(bool _skipBreachSting)
	{
		Managers.Music.PlayGameplayMusic(musicTrackName, currentFile, _skipBreachSting);
	}

	public void PlayDeveloperCommentary()
	{
		if (Managers.Music.PlayDeveloperCommentary(commentaryName)) Managers.TutorialBox.CreateCommentaryPlayerBox();
	}

	public void ResetConfidenceGoals()
	{
		foreach (ConfidenceGoal goal in confidenceGoals)
		{
			goal.ResetProgress();
		}
	}

	public void RecalculateRoomsAfterAction()
	{
		Managers.Rooms.RegenerateRooms();
		Managers.Rooms.RecalculateSealedRooms();
	}

	public void AddCharacterToBlinkOutOrder(CharacterNames _character)
	{
		blinkOutOrder.Add(_character);
	}

	public T GetObjectiveOfType<T>() where T : LevelObjective
	{
		return objectives.OfType<T>().FirstOrDefault();
	}

	public string GetCurrentRecipeName()
	{
		return string.IsNullOrEmpty(recipeName) ? missionData.generatedRecipeName : recipeName;
	}

	public bool CurrentLevelIsValid()
	{
		return currentFile.Exists() && Lists.RealWizards.Any();
	}

	/// <summary>
	/// Swaps the built-in wizards for the ones chosen on the character select screen, when the
	/// choice was made for this level.
	/// </summary>
	private void ApplyReplacements()
	{
		if (replacementLevelName != currentFile.GetSaveDataString())
		{
			return;
		}
		foreach (CharacterReplacement replacement in replacements.Where(_r => _r.prefabName != _r.replacementPrefabName))
		{
			PrefabSaveBehaviour original = GetSaveables().FirstOrDefault(_s => _s.prefabName == replacement.prefabName && _s.GetComponent<Wizard>() != null);
			if (original == null || !Managers.Save.saveablesMap.ContainsKey(replacement.replacementPrefabName))
			{
				continue;
			}
			PrefabSaveBehaviour newWizard = Instantiate(Managers.Save.saveablesMap[replacement.replacementPrefabName], original.transform.position, original.transform.rotation);
			newWizard.instanceID = original.instanceID;
			SetObjectsContainer(newWizard.gameObject);
			original.gameObject.SetActive(false);
			original.transform.SetParent(null);
			Destroy(original.gameObject);
		}
	}
	#endregion

	#region Moving on
	/// <summary>
	/// In the editor, opens the next level of the folder. In play, the level end menu shows and
	/// the return mode decides what follows once it is left.
	/// </summary>
	public void GoToNextLevel(bool _inEditor, bool _skipped)
	{
		if (_inEditor)
		{
			currentFile = currentFile.GetNextLevelFile();
			if (currentFile.Exists())
			{
				LoadLevelForEditor(currentFile);
			}
			return;
		}

		removePerksAtEnd.ForEach(_perk => Managers.Perks.UnacquirePerk(_perk, false));
		if (blinkOutOrder.Any())
		{
			Managers.Progress.SetBlinkOutOrder(blinkOutOrder);
		}
		if (carryOverWizardPositions)
		{
			Managers.Progress.RecordWizardPositionsForLevel(currentFile.GetSaveDataString());
		}
		Managers.Save.DeleteAllTurnStates();
		Managers.Save.SaveProgressData();

		advancePending = true;
		Mode.ChangeToLevelTransition();
		if (!_skipped)
		{
			Managers.InGameMenu.LaunchInMode(MenuMode.endMission);
		}
	}

	private void AdvanceAfterLevel()
	{
		switch (returnMode)
		{
			case ReturnMode.LevelEditor:
				Managers.Stage.LoadLevelEditor();
				break;
			case ReturnMode.Workshop:
				Managers.Stage.LoadMainMenuScene(MenuMode.workshopLevels);
				break;
			case ReturnMode.FlashbackSingle:
			case ReturnMode.FlashbackLevel:
				ReturnToMetaMenu();
				break;
			default:
				LevelFile next = returnMode == ReturnMode.FlashbackMission ? currentFile.GetNextReplayableLevelFile() : currentFile.GetNextLevelFile();
				bool lastLevel = returnMode == ReturnMode.FlashbackMission ? currentFile.IsLastReplayableLevelFile() : currentFile.IsLastLevelFile();
				if (lastLevel)
				{
					CompleteMission();
				}
				else
				{
					LoadLevel(next, returnMode);
					PlayCurrentLevel();
				}
				break;
		}
	}

	/// <summary>
	/// The whole mission is done: a campaign stage completes, anything else returns to the menu
	/// it came from.
	/// </summary>
	public void CompleteMission()
	{
		Managers.Save.DeleteAllTurnStates();
		if (returnMode == ReturnMode.Campaign)
		{
			Managers.Stage.CompleteGameplayStage();
		}
		else if (returnMode == ReturnMode.Workshop)
		{
			Managers.Stage.LoadMainMenuScene(MenuMode.workshopLevels);
		}
		else if (returnMode == ReturnMode.LevelEditor)
		{
			Managers.Stage.LoadLevelEditor();
		}
		else
		{
			ReturnToMetaMenu();
		}
	}

	private void ReturnToMetaMenu()
	{
		bool dreams = currentFile.IsOfficial() && Managers.Stage.AllStageDreamsBuildings.Contains(currentFile.folder);
		Managers.Stage.LoadMetaMenuWithoutStage(dreams ? MetaMenu.MetaMenuScene.Dreams : MetaMenu.MetaMenuScene.Chapter);
	}
	#endregion

	#region Contents
	public void SetObjectsContainer(GameObject _object)
	{
		_object.transform.SetParent(_object.GetComponent<Person>() != null ? peopleContainer : levelContainer, true);
	}

	public void SetBuildingContainer(GameObject _object)
	{
		_object.transform.SetParent(buildingContainer, true);
	}

	public List<PrefabSaveBehaviour> GetSaveables()
	{
		List<PrefabSaveBehaviour> saveables = new List<PrefabSaveBehaviour>(levelContainer.GetComponentsInChildren<PrefabSaveBehaviour>(true));
		saveables.AddRange(peopleContainer.GetComponentsInChildren<PrefabSaveBehaviour>(true));
		return saveables;
	}

	/// <summary>
	/// Removes the level's objects. For a turn state only the objects that change during play go;
	/// the static ones stay. Objects are switched off and taken out of the containers at once,
	/// because Destroy only acts at the end of the frame.
	/// </summary>
	public void DestroyLevelContents(bool _turnStateOnly)
	{
		foreach (Transform container in new[] { levelContainer, peopleContainer })
		{
			for (int i = container.childCount - 1; i >= 0; i--)
			{
				Transform child = container.GetChild(i);
				PrefabSaveBehaviour saveable = child.GetComponent<PrefabSaveBehaviour>();
				if (_turnStateOnly && saveable != null && saveable.isStatic)
				{
					continue;
				}
				RemoveObject(child);
			}
		}
		if (!_turnStateOnly)
		{
			levelTiles.Clear();
			LevelWizards.Clear();
		}
	}

	public void DestroyBuildingContents()
	{
		for (int i = buildingContainer.childCount - 1; i >= 0; i--)
		{
			RemoveObject(buildingContainer.GetChild(i));
		}
		buildingTiles.Clear();
		buildingCharacters.Clear();
		currentBuildingFolder = "";
		buildingArtAssigned = false;
	}

	private static void RemoveObject(Transform _object)
	{
		_object.gameObject.SetActive(false);
		_object.SetParent(null);
		Destroy(_object.gameObject);
	}

	public void AddCharacterToBuilding(CharacterNames _character)
	{
		buildingCharacters.Add(_character);
	}

	public void FinishLoadingBuilding()
	{
		buildingTiles = new TileStorage(buildingContainer.GetComponentsInChildren<PlaceholderTile>(true));
		buildingArtAssigned = false;
	}

	public void RebuildLevelTileStore()
	{
		levelTiles = new TileStorage(levelContainer.GetComponentsInChildren<PlaceholderTile>());
	}

	/// <summary>
	/// Bounds of the level's floors, taken from the tiles now in the level container.
	/// </summary>
	public void CalculateLevelBounds()
	{
		RebuildLevelTileStore();
		List<GridPosition> floors = levelTiles.AllTiles().Where(_tile => _tile.type.IsAnyFloor()).Select(_tile => _tile.gridPosition).ToList();
		if (floors.Count == 0)
		{
			XMin = XMax = ZMin = ZMax = 0;
		}
		else
		{
			XMin = floors.Min(_pos => _pos.x);
			XMax = floors.Max(_pos => _pos.x);
			ZMin = floors.Min(_pos => _pos.z);
			ZMax = floors.Max(_pos => _pos.z);
		}
		Vector3 min = new Vector3(XMin - 0.5f, 0f, ZMin - 0.5f);
		Vector3 max = new Vector3(XMax + 0.5f, 0f, ZMax + 0.5f);
		LevelBounds = new Bounds((min + max) / 2f, max - min);
	}

	public bool PositionIsInLevelBounds(GridPosition _position)
	{
		return _position != GridPosition.NullGridPosition && _position.x >= XMin && _position.x <= XMax && _position.z >= ZMin && _position.z <= ZMax;
	}

	public bool PositionIsInLevelBounds(Vector3 _position)
	{
		return PositionIsInLevelBounds(_position.AsGridPosition());
	}

	public IEnumerable<GridPosition> ValidPositions
	{
		get
		{
			for (int x = XMin; x <= XMax; x++)
			{
				for (int z = ZMin; z <= ZMax; z++)
				{
					yield return new GridPosition(x, z);
				}
			}
		}
	}

	public void ForEachValidPosition(Action<int, int> _action)
	{
		for (int x = XMin; x <= XMax; x++)
		{
			for (int z = ZMin; z <= ZMax; z++)
			{
				_action(x, z);
			}
		}
	}

	public void ForEachValidPosition(Action<GridPosition> _action)
	{
		ForEachValidPosition((x, z) => _action(new GridPosition(x, z)));
	}

	/// <summary>
	/// Hides the building's tiles where the level has floor, keeping the walls that still close
	/// off the building's own floors.
	/// </summary>
	public void HideBuildingAroundLevel()
	{
		buildingTiles.ClearNulls();
		buildingTiles.ActivateAll();
		HashSet<GridPosition> levelFloors = new HashSet<GridPosition>(levelTiles.AllTiles().Where(_tile => _tile != null && _tile.type.IsAnyFloor()).Select(_tile => _tile.gridPosition));
		buildingTiles.DeactivateTilesAtPositions(levelFloors);
	}

	public void SetFinaleTemplate(bool _isFinaleTemplate)
	{
		isFinaleTemplate = _isFinaleTemplate;
	}

	public void SetYAngle(float _angle)
	{
		yAngle = _angle;
		cameraPosition = null;
		Managers.Camera.ResetCamera(true);
	}

	public void SetCameraPosition(LevelCameraPosition _position)
	{
		cameraPosition = _position;
	}
	#endregion

	#region Level generation
	/// <summary>
	/// Fills every cell inside the bounds that has no floor with space fill.
	/// </summary>
	public void AddSpaceFill()
	{
		CalculateLevelBounds();
		ForEachValidPosition(_pos =>
		{
			if (!levelTiles.TilesAtPosition(_pos).Any(_tile => _tile.type.IsAnyFloor() || _tile.type == TileType.SpaceFill || _tile.type == TileType.SpaceFillSolid))
			{
				PlaceTile(TileType.SpaceFill, _pos, Quaternion.identity);
			}
		});
	}

	/// <summary>
	/// Closes every floor edge that leads to a cell without floor with a wall, unless a wall,
	/// window, door or anti-wall already stands on that edge.
	/// </summary>
	public void AddMissingWalls(bool _darkWalls)
	{
		RebuildLevelTileStore();
		var blockers = levelTiles.CanBlockAutoWall().ToList();
		GridPosition[] directions = { new GridPosition(1, 0), new GridPosition(-1, 0), new GridPosition(0, 1), new GridPosition(0, -1) };
		foreach (PlaceholderTile floor in levelTiles.AllTiles().Where(_tile => _tile.type.IsAnyFloor()).ToList())
		{
			GridPosition pos = floor.gridPosition;
			foreach (GridPosition direction in directions)
			{
				GridPosition outside = pos + direction;
				if (levelTiles.AnyFloorAtPosition(outside))
				{
					continue;
				}
				if (blockers.Any(_wall => (_wall.gridPosition == pos && _wall.FacingPosition == outside) || (_wall.gridPosition == outside && _wall.FacingPosition == pos)))
				{
					continue;
				}
				PlaceholderTile wall = PlaceTile(_darkWalls ? TileType.DarkWall : TileType.Wall, pos, Quaternion.LookRotation(direction.AsVector3()));
				if (wall != null)
				{
					blockers.Add(wall);
				}
			}
		}
	}

	/// <summary>
	/// An outer window that ends up with floor on both sides, as where levels are joined, becomes
	/// an interior window.
	/// </summary>
	public void FixWindows()
	{
		foreach (PlaceholderTile window in levelTiles.TilesOfType(TileType.Window))
		{
			if (levelTiles.AnyFloorAtPosition(window.gridPosition) && levelTiles.AnyFloorAtPosition(window.FacingPosition))
			{
				window.type = TileType.WindowInterior;
			}
		}
	}

	/// <summary>
	/// Places the first saveable prefab whose placeholder has the given type.
	/// </summary>
	private PlaceholderTile PlaceTile(TileType _type, GridPosition _position, Quaternion _rotation)
	{
		PrefabSaveBehaviour prefab = Managers.Save.saveablesMap.Values.FirstOrDefault(_prefab => _prefab is PlaceholderTile _tile && _tile.type == _type);
		if (prefab == null)
		{
			Dev.LogError("LevelManager", "No saveable prefab for tile type:", _type);
			return null;
		}
		PlaceholderTile tile = Instantiate(prefab, _position.AsVector3(), _rotation, levelContainer) as PlaceholderTile;
		levelTiles.AddTile(tile);
		return tile;
	}
	#endregion

	#region Save and load
	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);
		objectives.SaveData(_writer);
		confidenceGoals.SaveData(_writer);
		if (Managers.Save.savingTurnState)
		{
			stats.SaveData(_writer);
			abilityStats.SaveData(_writer);
			Managers.Rooms.SaveData(_writer);
			finaleDialog?.SaveData(_writer);
			blinkOutOrder.ForEach(_name => _writer.WriteListData("blinkOutOrder", _name));
			return;
		}

		unlockAtStart.ForEach(_unlock => _writer.WriteListData("unlockable", _unlock.saveName));
		grantPerksAtStart.ForEach(_perk => _writer.WriteListData("grantPerk", _perk.SaveName));
		removePerksAtEnd.ForEach(_perk => _writer.WriteListData("removePerk", _perk.SaveName));
		singleLevelPerks.ForEach(_perk => _writer.WriteListData("singleLevelPerk", _perk.SaveName));
		_writer.WriteData("musicTrackCategory", musicTrackName.category);
		_writer.WriteData("musicTrackName", musicTrackName.name);
		_writer.WriteData("breachIntroTrackCategory", breachIntroTrackName.category);
		_writer.WriteData("breachIntroTrackName", breachIntroTrackName.name);
		_writer.WriteData("playMusicSeamless", playMusicSeamless);
		_writer.WriteNullableData("commentaryName", commentaryName);
		commentaryDevs.ForEach(_dev => _writer.WriteListData("commentaryDev", _dev));
		_writer.WriteNullableData("dialogName", dialogName);
		_writer.WriteNullableData("conversationStyle", conversationStyle);
		_writer.WriteNullableData("tilesetName", tilesetName);
		foreach (string tag in tilesetProhibitedTags)
		{
			_writer.WriteListData("tilesetProhibitedTag", tag);
		}
		_writer.WriteData("isFinale", isFinale);
		_writer.WriteData("disableAutoWall", disableAutoWall);
		_writer.WriteData("carryOverWizardPositions", carryOverWizardPositions);
		_writer.WriteData("requireWizardsToEnterRoom", requireWizardsToEnterRoom);
		_writer.WriteData("ignoreReinforcementDifficulty", ignoreReinforcementDifficulty);
		_writer.WriteData("ignoreActionsDifficulty", ignoreActionsDifficulty);
		_writer.WriteData("badgeTurnLimit", badgeTurnLimit);
		_writer.WriteData("badgeTimeLimit", badgeTimeLimit);
		_writer.WriteData("badgeDefenestrationLimit", badgeDefenestrationLimit);
		_writer.WriteData("initialSelectedWizard", initialSelectedWizard);
		_writer.WriteData("yAngle", yAngle);
		cameraPosition?.SaveData(_writer, "level");
		creditsCameraPosition?.SaveData(_writer, "credits");
	}

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);
		objectives.LoadData(_data);
		confidenceGoals.LoadData(_data);
		if (Managers.Save.loadingTurnStateOnly)
		{
			stats.LoadData(_data);
			abilityStats.LoadData(_data);
			roomData = _data;
			finaleDialog = FinaleDialogManager.LoadFinaleDialogManager(_data);
			blinkOutOrder = _data.ContainsKey("blinkOutOrder") ? _data.FindList("blinkOutOrder").valuesAsEnum<CharacterNames>().ToList() : new List<CharacterNames>();
			return;
		}

		roomData = _data;
		SaveManager.LoadUnlockDataFromLevelFile(_data, unlockAtStart, grantPerksAtStart, singleLevelPerks, removePerksAtEnd);
		musicTrackName = new MusicTrackName(_data.GetValueOrDefault("musicTrackCategory", ""), _data.GetValueOrDefault("musicTrackName", ""));
		breachIntroTrackName = new MusicTrackName(_data.GetValueOrDefault("breachIntroTrackCategory", ""), _data.GetValueOrDefault("breachIntroTrackName", ""));
		playMusicSeamless = _data.GetBoolValueOrDefault("playMusicSeamless", false);
		commentaryName = _data.GetValueOrDefault("commentaryName", "");
		commentaryDevs = _data.ContainsKey("commentaryDev") ? _data.FindList("commentaryDev").valuesAsEnum<Developers>().ToList() : new List<Developers>();
		dialogName = _data.GetValueOrDefault("dialogName", null);
		conversationStyle = _data.GetValueOrDefault("conversationStyle", null);
		tilesetName = _data.GetValueOrDefault("tilesetName", null);
		tilesetProhibitedTags = _data.ContainsKey("tilesetProhibitedTag") ? new HashSet<string>(_data.FindList("tilesetProhibitedTag")) : new HashSet<string>();
		isFinale = _data.GetBoolValueOrDefault("isFinale", false);
		disableAutoWall = _data.GetBoolValueOrDefault("disableAutoWall", false);
		carryOverWizardPositions = _data.GetBoolValueOrDefault("carryOverWizardPositions", false);
		requireWizardsToEnterRoom = _data.GetBoolValueOrDefault("requireWizardsToEnterRoom", false);
		ignoreReinforcementDifficulty = _data.GetBoolValueOrDefault("ignoreReinforcementDifficulty", false);
		ignoreActionsDifficulty = _data.GetBoolValueOrDefault("ignoreActionsDifficulty", false);
		badgeTurnLimit = _data.GetIntValueOrDefault("badgeTurnLimit", 0);
		badgeTimeLimit = _data.GetIntValueOrDefault("badgeTimeLimit", 0);
		badgeDefenestrationLimit = _data.GetFloatValueOrDefault("badgeDefenestrationLimit", 0f);
		initialSelectedWizard = _data.GetEnumValueOrDefault("initialSelectedWizard", CharacterNames.None);
		yAngle = _data.GetFloatValueOrDefault("yAngle", 0f);
		cameraPosition = LevelCameraPosition.Load(_data, "level");
		creditsCameraPosition = LevelCameraPosition.Load(_data, "credits");
	}

	public override void FinishLoadingData()
	{
		base.FinishLoadingData();
		objectives.FinishLoadingData();
		confidenceGoals.FinishLoadingData();
		if (Managers.Save.loadingTurnStateOnly)
		{
			// The building and static tiles stay for a turn state, so the rooms are still the
			// level's; only their sealing comes from the file.
			Managers.Rooms.LoadData(roomData);
		}
	}
	#endregion
}
