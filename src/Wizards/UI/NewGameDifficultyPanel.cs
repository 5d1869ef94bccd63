/*
 * Starts a new game at a chosen difficulty. Each of the three buttons first plays the main menu's
 * zoom and runs the reset only in its completion callback. The reset wipes and saves permanent
 * progress, stores and saves the chosen difficulty, deletes every saved turn state and then loads
 * the next stage.
 */
using Wizards.SaveSystem;

namespace Wizards.UI
{
    public class NewGameDifficultyPanel : AbstractMenuPanel
    {
        public MainMenuButton easierButton;
        public MainMenuButton defaultButton;
        public MainMenuButton hardButton;

        private void Awake()
        {
            easierButton.AssignAction( () => OnStartButtonAnimate(Difficulty.Mode.easy) );
            defaultButton.AssignAction( () => OnStartButtonAnimate(Difficulty.Mode.normal) );
            hardButton.AssignAction( () => OnStartButtonAnimate(Difficulty.Mode.hard) );
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.newGameDifficulty;
        }

        public void OnStartButtonAnimate( Difficulty.Mode _difficulty )
        {
            MenuHelper.mainMenu.PlayZoom(() =>
            {
                OnStartButtonClick(_difficulty);
            });
        }

        /// <summary>
        /// The order matters. Progress is cleared and saved, the difficulty is saved and turn
        /// states are deleted before the next stage loads, so that stage starts from the cleared
        /// data.
        /// </summary>
        public void OnStartButtonClick( Difficulty.Mode _difficulty )
        {
            Managers.Analytics.LevelQuitEvent();
            Managers.Save.ResetPermanentProgressData();
            Managers.Save.SaveProgressData();
            
            Managers.Options.SetDifficultyMode( _difficulty );
            Managers.Save.SaveOptionsData();
            
            Managers.Save.DeleteAllTurnStates();
            Managers.Stage.LoadNextStage();
        }
    }
}
