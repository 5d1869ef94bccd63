/*
 * Rating button that can stay highlighted through isSelected. Selected or hovered buttons use the
 * first image's starting colour and the text colour. Available ones use the unselected colour, and
 * the rest use the unavailable colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
  public class LevelRatingButton : MainMenuButton
  {
    Color   imageColor;

    [System.NonSerialized]
    public bool isSelected;

    protected override void Awake()
    {
      base.Awake();

      // The starting colour of the first tinted image is kept as the highlight colour.
      if (imagesToColour.Count > 0)
      {
        imageColor = imagesToColour[0].color;
      }
      else
      {
        Dev.LogError("ColorImageButton", "ColorImageButton has no images to color!");
      }
    }

    protected override Color GetImageColour()
    {
      if (isSelected || isHovering) { return imageColor; }
      if (IsAvailable()) { return unselectedColour; }

      return unavailableColour;
    }

    protected override void UpdateTextColour()
    {
      if (isSelected || isHovering) { myText.color = textColor; }
      else if (IsAvailable()) { myText.color = unselectedColour; }
      else { myText.color = unavailableColour; }
    }
  }
}
