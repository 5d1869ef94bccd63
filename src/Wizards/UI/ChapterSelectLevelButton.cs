/*
 * Menu button that shows its highlight image only while hovered, after the base update has set
 * isHovering.
 */
using UnityEngine;

namespace Wizards.UI
{
  public class ChapterSelectLevelButton : MainMenuButton
  {
    [Header("Chapter Select Level Button")]
    public GameObject highlightImage;

    protected override void Update()
    {
      base.Update();

      highlightImage.ChangeActive(isHovering);
    }
  }
}
