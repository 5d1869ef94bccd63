/*
 * Routes menu requests either to the registered main menu scene or to the in-game menu, chosen on
 * each call by whether the game is in the menu scene. In the menu scene, lookups return null and
 * commands do nothing until a MainMenuScene has registered itself.
 */
namespace Wizards.UI
{
	public static class MenuHelper
	{
		/// <summary>
		/// Set by MainMenuScene.Awake and read by every member here.
		/// </summary>
		public static MainMenuScene mainMenu;

		public static MainMenuPanel mainPanel
		{
			get
			{
				if (!Mode.MenuScene())
				{
					return Managers.InGameMenu.mainPanel;
				}
				return mainMenu?.mainPanel;
			}
		}

		public static ControlOptionsPanel controlOptionsPanel
		{
			get
			{
				if (!Mode.MenuScene())
				{
					return Managers.InGameMenu.controlOptionsPanel;
				}
				return mainMenu?.controlOptionsPanel;
			}
		}

		public static RebindControlsPanel rebindPanel
		{
			get
			{
				if (!Mode.MenuScene())
				{
					return Managers.InGameMenu.rebindPanel;
				}
				return mainMenu?.rebindPanel;
			}
		}

		public static DifficultyOptionsPanel difficultyPanel
		{
			get
			{
				if (!Mode.MenuScene())
				{
					return Managers.InGameMenu.difficultyPanel;
				}
				return mainMenu?.difficultyPanel;
			}
		}

		public static ChapterSelectPanel chapterSelectPanel
		{
			get
			{
				if (!Mode.MenuScene())
				{
					return Managers.InGameMenu.chapterSelectPanel;
				}
				return mainMenu?.chapterSelectPanel;
			}
		}

		public static void Back()
		{
			if (Mode.MenuScene())
			{
				if (mainMenu != null)
				{
					mainMenu.MenuBack();
				}
			}
			else
			{
				Managers.InGameMenu.MenuBack(true);
			}
		}

		public static bool CanUseMenuBackControl()
		{
			if (!Mode.MenuScene())
			{
				// Back is blocked only outside the menu scene, at the root of a special menu scene
				// or mode.
				if ((Managers.InGameMenu.inSpecialMenuScene || Managers.InGameMenu.inSpecialMenuMode) && Managers.InGameMenu.InMenuRoot)
				{
					return false;
				}
			}
			return true;
		}

		public static void SetMode(MenuMode _mode)
		{
			if (Mode.MenuScene())
			{
				if (mainMenu != null)
				{
					mainMenu.SetMenuMode(_mode);
				}
			}
			else
			{
				Managers.InGameMenu.MenuMode = _mode;
			}
		}

		/// <summary>
		/// Null means no menu is available: in the menu scene before registration, or in neither
		/// menu mode.
		/// </summary>
		public static MenuMode? GetMode()
		{
			if (Mode.MenuScene())
			{
				if (mainMenu != null)
				{
					return mainMenu.MenuMode;
				}
			}
			else if (Mode.InGameMenu())
			{
				return Managers.InGameMenu.MenuMode;
			}
			return null;
		}
	}
}
