/*
 * Shown in new-game mode. Its single button switches the menu to difficulty selection, which
 * performs the actual reset.
 */
namespace Wizards.UI
{
    public class NewGamePanel : AbstractMenuPanel
    {
        public MainMenuButton newGameButton;

        private void Awake()
        {
            newGameButton.AssignAction(OnNewGameClick);
        }
        
        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.newGame;
        }

        public void OnNewGameClick()
        {
            MenuHelper.SetMode(MenuMode.newGameDifficulty);
        }
    }
}
