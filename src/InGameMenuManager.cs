using UnityEngine;
using Wizards.UI;

/// <summary>
/// Hosts the in-game menu panels under its canvas, as MainMenuScene does for the title menu: a
/// stack of menu modes over a root mode decides which panel shows. Opening the menu switches to
/// the in-game menu mode; leaving it restores the mode it was opened from.
/// </summary>
public class InGameMenuManager : MonoBehaviour
{
	/// <summary>
	/// Whether the level end panel offers the rating screen before moving on.
	/// </summary>
	public static bool showLevelRatingPanel = true;

	public Canvas theCanvas;

	public Mode.Modes restoreMode;
	public bool inSpecialMenuMode { get; private set; }
	public bool overlayOpenLastFrame { get; private set; }

	public MainMenuPanel mainPanel { get; private set; }
	public PerksPanel perksPanel { get; private set; }
	public QuickPerksPanel quickPerksPanel { get; private set; }
	public PerkRatingsPanel perkRatingsPanel { get; private set; }
	public ChapterSelectPanel chapterSelectPanel { get; private set; }
	public MissionSelectPanel missionSelectPanel { get; private set; }
	public ChatSelectPanel chatSelectPanel { get; private set; }
	public OutfitsPanel outfitsPanel { get; private set; }
	public DreamsPanel dreamsPanel { get; private set; }
	public LevelEndPanel levelEndPanel { get; private set; }
	public ControlOptionsPanel controlOptionsPanel { get; private set; }
	public DifficultyOptionsPanel difficultyPanel { get; private set; }
	public RebindControlsPanel rebindPanel { get; private set; }

	private MenuPanels panels;
	private bool panelsShown;

	public MenuMode MenuMode
	{
		get { return panels.menuMode; }
		set { panels.PushMenuMode(value); }
	}

	public bool InMenuRoot => MenuMode == panels.defaultMenuMode;

	/// <summary>
	/// True while a meta menu scene (perks, missions, chat, outfits, chapters) is open behind the
	/// menu.
	/// </summary>
	public bool inSpecialMenuScene => (perksPanel != null && perksPanel.inPerksScene)
		|| (perkRatingsPanel != null && perkRatingsPanel.inPerksScene)
		|| (missionSelectPanel != null && missionSelectPanel.inMissionSelectScene)
		|| (chatSelectPanel != null && chatSelectPanel.inChatSelectScene)
		|| (outfitsPanel != null && outfitsPanel.inOutfitScene)
		|| (chapterSelectPanel != null && chapterSelectPanel.inChapterSelectScene);

	/// <summary>
	/// The PerksMenu-style panel now in use.
	/// </summary>
	public AbstractPerksPanel ActivePerkPanel
	{
		get
		{
			if (MenuMode == MenuMode.quickPerks) { return quickPerksPanel; }
			if (MenuMode == MenuMode.perkRatings) { return perkRatingsPanel; }
			return perksPanel;
		}
	}

	private void Awake()
	{
		// Found in Awake so the panels' own Awake and Start can already reach each other here.
		panels = new MenuPanels(GetComponentsInChildren<AbstractMenuPanel>(true));
		if (theCanvas == null)
		{
			theCanvas = GetComponentInChildren<Canvas>(true);
		}
		mainPanel = GetComponentInChildren<MainMenuPanel>(true);
		perksPanel = GetComponentInChildren<PerksPanel>(true);
		quickPerksPanel = GetComponentInChildren<QuickPerksPanel>(true);
		perkRatingsPanel = GetComponentInChildren<PerkRatingsPanel>(true);
		chapterSelectPanel = GetComponentInChildren<ChapterSelectPanel>(true);
		missionSelectPanel = GetComponentInChildren<MissionSelectPanel>(true);
		chatSelectPanel = GetComponentInChildren<ChatSelectPanel>(true);
		outfitsPanel = GetComponentInChildren<OutfitsPanel>(true);
		dreamsPanel = GetComponentInChildren<DreamsPanel>(true);
		levelEndPanel = GetComponentInChildren<LevelEndPanel>(true);
		controlOptionsPanel = GetComponentInChildren<ControlOptionsPanel>(true);
		difficultyPanel = GetComponentInChildren<DifficultyOptionsPanel>(true);
		rebindPanel = GetComponentInChildren<RebindControlsPanel>(true);
	}

	private void Update()
	{
		if (Mode.mode == Mode.Modes.inGameMenu)
		{
			panels.Update();
			panelsShown = true;
		}
		else if (panelsShown)
		{
			// Left by a mode change elsewhere, such as a level restart from the menu.
			panels.ParentClosed();
			panelsShown = false;
		}
	}

	private void LateUpdate()
	{
		overlayOpenLastFrame = Managers.Steam != null && Managers.Steam.overlayOpen;
	}

	/// <summary>
	/// Opens the menu at a mode. With restore, an open menu keeps its way back to the mode shown
	/// now; otherwise the mode becomes the menu's root, and backing out of it leaves the menu.
	/// </summary>
	public void LaunchInMode(MenuMode _mode, bool restore = false)
	{
		if (restore && Mode.mode == Mode.Modes.inGameMenu)
		{
			panels.PushMenuMode(_mode);
		}
		else
		{
			panels.ClearModes();
			panels.defaultMenuMode = _mode;
		}
		inSpecialMenuMode = false;
		Mode.ChangeToInGameMenu();
	}

	/// <summary>
	/// Opens a meta menu panel as a root that Back cannot leave.
	/// </summary>
	private void LaunchSpecialPanel(MenuMode _mode)
	{
		LaunchInMode(_mode);
		inSpecialMenuMode = true;
	}

	public void LaunchMenuPerksPanel() { LaunchSpecialPanel(MenuMode.perks); }
	public void LaunchPerkRatingPanel() { LaunchSpecialPanel(MenuMode.perkRatings); }
	public void LaunchChapterSelectPanel() { LaunchSpecialPanel(MenuMode.chapterSelect); }
	public void LaunchNewGameChapterSelectPanel() { LaunchSpecialPanel(MenuMode.newGameChapterSelect); }
	public void LaunchChapterIntroPanel() { LaunchSpecialPanel(MenuMode.chapterIntro); }
	public void LaunchDreamSelectPanel() { LaunchSpecialPanel(MenuMode.dreamSelect); }
	public void LaunchChatSelectPanel() { LaunchSpecialPanel(MenuMode.chatSelect); }
	public void LaunchOutfitPanel() { LaunchSpecialPanel(MenuMode.outfits); }

	/// <summary>
	/// Goes back one menu; at the root of an ordinary menu that leaves the menu.
	/// </summary>
	public void MenuBack(bool _exitAtRoot = true)
	{
		if (!panels.SubMenuBack() && _exitAtRoot && !inSpecialMenuMode && !inSpecialMenuScene)
		{
			ExitMenu();
		}
	}

	/// <summary>
	/// Closes the menu and restores the mode it was opened from, or, with transition, moves into
	/// the level transition that follows the level end menu.
	/// </summary>
	public void ExitMenu(bool transition = false)
	{
		panels.ClearModes();
		panels.defaultMenuMode = MenuMode.main;
		inSpecialMenuMode = false;
		panels.ParentClosed();
		if (transition)
		{
			Mode.ChangeToLevelTransition();
		}
		else if (Mode.mode == Mode.Modes.inGameMenu)
		{
			Mode.RestoreMode(restoreMode);
		}
	}

	/// <summary>
	/// The menu key closes an ordinary menu from anywhere in it; meta menu panels stay open.
	/// </summary>
	public void ExitMenuViaMenuOpenControl()
	{
		if (!inSpecialMenuMode && !inSpecialMenuScene)
		{
			ExitMenu();
		}
	}

	public void OnFeedbackClick()
	{
		Managers.Feedback.InitializeTrello();
		LaunchInMode(MenuMode.feedback, true);
	}

	public void OnBugReportClick()
	{
		Managers.Feedback.InitializeTrello();
		LaunchInMode(MenuMode.bugReport, true);
	}
}
