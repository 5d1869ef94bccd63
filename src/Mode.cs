/*
 * Holds the game's single current mode as global static state, with predicates to query it and
 * methods to switch it. Some predicates also return true while a screenshot is pending for the
 * mode the in-game menu will return to, so code behaves as if in that mode while the menu is open.
 * Entering game speech or the in-game menu records the previous mode, which RestoreMode can set
 * back.
 */
using UnityEngine;

public static class Mode
{
	public enum Modes
	{
		bootstrap,
		game,
		levelTransition,
		levelEditor,
		saveList,
		inGameMenu,
		dialogue,
		map,
		titleCard,
		levelIntro,
		gameSpeech,
		menuScene,
		tutorialPopup,
		perkUnlockScreen
	}

	public static Modes mode { get; private set; }

	/// <summary>
	/// True only while a screenshot is pending and the given mode is the one the in-game menu saved
	/// as its return mode.
	/// </summary>
	private static bool InScreenshotMode(Modes _desiredMode)
	{
		return Managers.Screenshot.ScreenshotPending && _desiredMode == Managers.InGameMenu.restoreMode;
	}

	public static bool Game()
	{
		return mode == Modes.game || InScreenshotMode(Modes.game);
	}

	public static bool Dialogue()
	{
		return mode == Modes.dialogue || InScreenshotMode(Modes.dialogue);
	}

	public static bool Map()
	{
		return mode == Modes.map;
	}

    public static bool TitleCard()
    {
        return mode == Modes.titleCard;
    }
	
	public static bool LevelEditor()
	{
		return mode == Modes.levelEditor;
	}

	public static bool SaveList()
	{
		return mode == Modes.saveList;
	}

	public static bool InGameMenu()
	{
		// While a screenshot is pending the menu reports itself as closed, matching the
		// screenshot-aware predicates.
		return mode == Modes.inGameMenu && !Managers.Screenshot.ScreenshotPending;
	}

    public static bool MenuScene()
    {
        return mode == Modes.menuScene;
    }

    public static bool PerkUnlockScreen()
    {
        return mode == Modes.perkUnlockScreen;
    }

    public static bool AnyMenu()
    {
        return InGameMenu() || MenuScene();
    }

    public static bool LevelTransition()
	{
		return mode == Modes.levelTransition || InScreenshotMode(Modes.levelTransition);
	}

	public static bool LevelIntro()
	{
		return mode == Modes.levelIntro || InScreenshotMode(Modes.levelIntro);
	}

	public static bool GameSpeech()
	{
        return mode == Modes.gameSpeech || InScreenshotMode(Modes.gameSpeech);
    }

	public static bool TutorialPopup()
	{
        return mode == Modes.tutorialPopup || InScreenshotMode(Modes.tutorialPopup);
    }

	public static void ChangeToLevelTransition()
	{
		mode = Modes.levelTransition;
	}

	public static void ChangeToLevelIntro()
	{
		mode = Modes.levelIntro;
	}

    public static void ChangeToGameSpeech()
    {
        // The previous mode is stored only on first entry, so calling this again during a speech
        // doesn't overwrite it with gameSpeech. The pause also happens only on first entry.
        if (!GameSpeech())
        {
            Managers.Speech.restoreMode = mode;
            if (Managers.Speech.pauseTilComplete)
            {
                Managers.Time.paused = true;
            }
        }

        mode = Modes.gameSpeech;
    }

	public static void ChangeToDialogue()
	{
		mode = Modes.dialogue;
	}

	public static void ChangeToMap()
	{
		mode = Modes.map;
	}

    public static void ChangeToTitleCard()
    {
        mode = Modes.titleCard;
    }

	public static void ChangeToGameModeAndGoToWizardTurn()
	{
		mode = Modes.game;
		Managers.Turn.GoToWizardTurn();
	}
    
    public static void ChangeToGameMode()
    {
        mode = Modes.game;
    }

    public static void ChangeToLevelEditor()
	{
		mode = Modes.levelEditor;
	}

	public static void ChangeToSaveList()
	{
		mode = Modes.saveList;
	}

	public static void ChangeToInGameMenu()
	{
		// Same guard as for game speech: reopening the menu keeps the mode it will return to.
		if (mode != Modes.inGameMenu)
		{
			Managers.InGameMenu.restoreMode = mode;
		}
		mode = Modes.inGameMenu;
	}

	public static void ChangeToMenuScene()
	{
		mode = Modes.menuScene;
	}

    public static void ChangeToTutorialPopup()
    {
        mode = Modes.tutorialPopup;
    }

  public static void ChangeToPerkUnlockScreen()
    {
        mode = Modes.perkUnlockScreen;
    }

	/// <summary>
	/// Sets the mode directly, without recording a restore mode or pausing.
	/// </summary>
	public static void RestoreMode(Modes _restoreMode)
	{
		mode = _restoreMode;
	}
}
