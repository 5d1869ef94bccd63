/*
 * Acts as a global service locator: one scene component whose Awake looks up dozens of manager
 * components in the loaded scene, stores them in static properties, then builds a handful of plain
 * helper objects. Other code reaches each system through these statics, such as Managers.Sound or
 * Managers.Turn, so they are only valid after Awake has run. FindManagers can be called again to
 * refresh the lookups, and a few convenience properties forward to panels held by the in-game
 * menu.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Wizards;
using Wizards.TileSprite;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;
using Wizards.Stages;
using Wizards.Perks;
using Wizards.Controls;
using Wizards.Effects;
using Wizards.Dialog;
using Wizards.Dialog.Speed;
using Wizards.Dialog.Speech;
using Wizards.People;
using Wizards.Analytics;
using Wizards.Steam;
using Wizards.UI;
using Wizards.Music;
using Wizards.AI;
using Wizards.Messages;

public class Managers : MonoBehaviour {
	/// <summary>
	/// Set at the end of Awake, after every static is populated, so a non-null instance means the
	/// lookups and helper objects exist.
	/// </summary>
	public static Managers instance { get; private set; }
	
	/// <summary>
	/// Static, so one set of references is shared by the whole game, and only this class can assign
	/// them. Each holds whatever FindObjectOfType returned on the most recent FindManagers call,
	/// which is null when no active object of that type is in the scene.
	/// </summary>
	public static TurnManager Turn { get; private set; }
	public static SoundManager Sound { get; private set; }
	public static UIManager UI { get; private set; }
	public static InGameMenuManager InGameMenu { get; private set; }
	public static TileSpriteManager TileSprite { get; private set; }
	public static SaveManager Save { get; private set; }
	public static LevelManager Level { get; private set; }
	public static LevelEditor LevelEditor { get; private set; }
	public static StageManager Stage { get; private set; }
	public static PrefabManager Prefab { get; private set; }
	public static EffectsManager Effects { get; private set; }
	public static ControlManager Control { get; private set; }
	public static InputManager Input { get; private set; }
	public static VirtualCursor VirtualCursor { get; private set; }
	public static CursorManager Cursor { get; private set; }
	public static CameraManager Camera { get; private set; }
	public static ArtManager Art { get; private set; }
	public static TimeManager Time { get; private set; }
	public static EventManager Events { get; private set; }
	public static DebugManager Debug { get; private set; }
	public static InstructionManager Instructions { get; private set; }
	public static ClickPriorityManager ClickPriority { get; private set; }
	public static StatusItemManager StatusItems { get; private set; }
	public static ProgressManager Progress { get; private set; }
	public static PerkManager Perks { get; private set; }
	public static FeedbackManager Feedback { get; private set; }
	public static ScreenshotManager Screenshot { get; private set; }
	public static SteamManager Steam { get; private set; }
	public static CharacterManager Characters { get; private set; }
	public static MapManager Map { get; private set; }
	public static ConversationManager Conversation { get; private set; }
	public static GameSpeechManager Speech { get; private set; }
	public static CasualSpeechManager CasualSpeech { get; private set; }
	public static FadeManager Fade { get; private set; }
	public static RatingsManager Ratings { get; private set; }
	public static TotalTimeManager TotalTime { get; private set; }
	public static MissionGenManager MissionGen { get; private set; }
	public static ConfidencePointManager ConfidencePoints { get; private set; }
	public static DialogSpeedSettings DialogSpeed { get; private set; }
	public static AnalyticsManager Analytics { get; private set; }
	public static OptionsSettings Options { get; private set; }
	public static FontManager Font { get; private set; }
	public static RegretManager Regret { get; private set; }
	public static MetaMenu MetaMenu { get; private set; }
	public static MusicManager Music { get; private set; }
	public static TurnPhaseGuideManager TurnPhaseGuide { get; private set; }
	public static TipsManager Tips { get; private set; }
	public static TutorialBoxManager TutorialBox { get; private set; }
	public static MainMenuScene MainMenu { get; private set; }
	/// <summary>
	/// These last seven are set in Awake rather than found in the scene, so FindManagers never
	/// changes them.
	/// </summary>
	public static HazardTileManager DangerGrid { get; private set; }
	public static PoolManager Pool { get; private set; }
	public static RoomsManager Rooms { get; private set; }
	public static NamesManager Names { get; private set; }
	public static MessageManager Message { get; private set; }
	public static DamagePlanner DamagePlanner { get; private set; }
	public static EnemyResurrectionPlanner ResurrectionPlanner { get; private set; }

	/// <summary>
	/// These read fields of InGameMenu on every access, so they follow whatever menu the last
	/// lookup found; if InGameMenu is null, reading any of them throws a NullReferenceException.
	/// </summary>
	public static PerksPanel PerksMenu {
		get { return InGameMenu.perksPanel; }
	}
	public static PerkRatingsPanel PerkRatingsMenu {
		get { return InGameMenu.perkRatingsPanel; }
	}
	public static AbstractPerksPanel ActivePerksMenu {
		get { return InGameMenu.ActivePerkPanel; }
	}
	public static MissionSelectPanel MissionSelectPanel {
		get { return InGameMenu.missionSelectPanel; }
	}
	public static ChatSelectPanel ChatSelectPanel {
		get { return InGameMenu.chatSelectPanel; }
	}
	public static OutfitsPanel OutfitsPanel {
		get { return InGameMenu.outfitsPanel; }
	}
	public static DreamsPanel DreamsPanel {
		get { return InGameMenu.dreamsPanel; }
	}
    
	void Awake(){
		// Scene lookups run before the helpers are built; each new Managers component that wakes
		// replaces all of these statics, the helper objects included.
		FindManagers();
		DangerGrid = new HazardTileManager();
		Pool = new PoolManager();
		Rooms = new RoomsManager();
		// Obtained through NamesManager.GetInstance instead of a constructor, unlike the other
		// helpers here.
		Names = NamesManager.GetInstance();
        Message = new MessageManager();
		
		DamagePlanner = new DamagePlanner();
		ResurrectionPlanner = new EnemyResurrectionPlanner();
		
		instance = this;
	}

	/// <summary>
	/// Returns the newly found component, except when nothing is found and an old reference still
	/// exists, in which case the old one is kept. Unity's overloaded null check treats a destroyed
	/// object as null, so a destroyed old manager is not kept. Example: old Map present and no
	/// MapManager in the new scene gives the old Map; no old Map and none found gives null.
	/// </summary>
	T FindManager<T>(T _oldManager) where T : Component {
		T managerAfterUpdate = FindObjectOfType<T>();
		if (_oldManager != null && managerAfterUpdate == null) {
			return _oldManager;
		}
		return managerAfterUpdate;
	}
	/// <summary>
	/// Public so the lookups can be repeated; every reference except Map is overwritten, becoming
	/// null when its type is absent, while Map survives through FindManager.
	/// </summary>
	public void FindManagers() {
		Turn = FindObjectOfType<TurnManager>();
		Sound = FindObjectOfType<SoundManager>();
		UI = FindObjectOfType<UIManager>();
		InGameMenu = FindObjectOfType<InGameMenuManager>();
		TileSprite = FindObjectOfType<TileSpriteManager>();
		Save = FindObjectOfType<SaveManager>();
		Level = FindObjectOfType<LevelManager>();
		LevelEditor = FindObjectOfType<LevelEditor>();
		Stage = FindObjectOfType<StageManager>();
		Prefab = FindObjectOfType<PrefabManager>();
		Effects = FindObjectOfType<EffectsManager>();
		Control = FindObjectOfType<ControlManager>();
		Input = FindObjectOfType<InputManager>();
		VirtualCursor = FindObjectOfType<VirtualCursor>();
		Cursor = FindObjectOfType<CursorManager>();
		Camera = FindObjectOfType<CameraManager>();
		Art = FindObjectOfType<ArtManager>();
		Time = FindObjectOfType<TimeManager>();
		Events = FindObjectOfType<EventManager>();
		Debug = FindObjectOfType<DebugManager>();
		Instructions = FindObjectOfType<InstructionManager>();
		ClickPriority = FindObjectOfType<ClickPriorityManager>();
		StatusItems = FindObjectOfType<StatusItemManager>();
		Progress = FindObjectOfType<ProgressManager>();
		Perks = FindObjectOfType<PerkManager>();
		Feedback = FindObjectOfType<FeedbackManager>();
		Screenshot = FindObjectOfType<ScreenshotManager>();
		Steam = FindObjectOfType<SteamManager>();
		Characters = FindObjectOfType<CharacterManager>();
		Map = FindManager(Map);
		Conversation = FindObjectOfType<ConversationManager>();
		Speech = FindObjectOfType<GameSpeechManager>();
		CasualSpeech = FindObjectOfType<CasualSpeechManager>();
		Fade = FindObjectOfType<FadeManager>();
		Ratings = FindObjectOfType<RatingsManager>();
		TotalTime = FindObjectOfType<TotalTimeManager>();
		MissionGen = FindObjectOfType<MissionGenManager>();
		ConfidencePoints = FindObjectOfType<ConfidencePointManager>();
		DialogSpeed = FindObjectOfType<DialogSpeedSettings>();
		Analytics = FindObjectOfType<AnalyticsManager>();
		Options = FindObjectOfType<OptionsSettings>();
		Font = FindObjectOfType<FontManager>();
		Regret = FindObjectOfType<RegretManager>();
		MetaMenu = FindObjectOfType<MetaMenu>();
		Music = FindObjectOfType<MusicManager>();
		TurnPhaseGuide = FindObjectOfType<TurnPhaseGuideManager>();
		Tips = FindObjectOfType<TipsManager>();
		TutorialBox = FindObjectOfType<TutorialBoxManager>();
		MainMenu = FindObjectOfType<MainMenuScene>();
	}
}
