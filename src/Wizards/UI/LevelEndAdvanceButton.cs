/*
 * Menu button that is unavailable while the level end panel is still running.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Wizards.UI
{
  public class LevelEndAdvanceButton : MainMenuButton
  {
    public override bool IsAvailable() => base.IsAvailable() && !Managers.InGameMenu.levelEndPanel.running;
  }
}
