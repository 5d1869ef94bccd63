/*
 * Wires the main menu's play buttons. Each action except New Game runs behind PlayZoom. The
 * continue button shows only once a stage has been completed, and the level editor button is
 * hidden on a Steam Deck.
 */
using UnityEngine;
using Wizards.Stages;

namespace Wizards.UI
{
    public class PlayPanel : AbstractMenuPanel
    {
        public MainMenuButton playButton;
        public MainMenuButton newGameButton;
        public MainMenuButton missionSelectButton;
        public MainMenuButton levelEditorButton;

        void Awake()
        {
            playButton.AssignAction(OnPlayClick);
            missionSelectButton.AssignAction(OnMissionSelectClick);
            levelEditorButton.AssignAction(OnLevelEditorClick);
            newGameButton.AssignAction(OnNewGameClick);
        }

        public override bool ShouldBeActive(MenuMode _mode) => (_mode == MenuMode.play);


        protected override void UpdatePanel()
        {
            base.UpdatePanel();
            // Any completed stage counts as a game in progress, which makes Continue available.
            bool newGameInProgress = Managers.Stage.NumberOfCompletedStages > 0;
            playButton.gameObject.SetActive(newGameInProgress);
            levelEditorButton.gameObject.SetActive(!Managers.Steam.RunningOnSteamdeck);
        }

        public void OnPlayClick() => MenuHelper.mainMenu.PlayZoom(() => Managers.Stage.ContinueGame());
        public void OnNewGameClick()
        {
            // Goes to the newGame mode when progress exists and straight to difficulty selection
            // when it does not.
            if (Managers.Stage.NumberOfCompletedStages > 0)
                MenuHelper.SetMode(MenuMode.newGame);
            else
                MenuHelper.SetMode(MenuMode.newGameDifficulty);
            
        }
        public void OnMissionSelectClick() => 
            MenuHelper.mainMenu.PlayZoom(() => Managers.Stage.LoadMetaMenuWithoutStage(MetaMenu.MetaMenuScene.NewGameChapterSelect));
        public void OnLevelEditorClick() => MenuHelper.mainMenu.PlayZoom(() => {
            Managers.Analytics.LevelQuitEvent();
            // Returns to the level editor mode if the menu's restore mode is already the level
            // editor; otherwise it loads the editor through the stage manager.
            if (Managers.InGameMenu.restoreMode == Mode.Modes.levelEditor)
                Mode.ChangeToLevelEditor();
            else
                Managers.Stage.LoadLevelEditor();
        
        });
    }
}
