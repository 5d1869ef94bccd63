/*
 * Developer list button for one loadable stage. It shows the stage's editor name and type, colours
 * both by type, and passes the stage to the callback given in SetStage when clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.Stages;

namespace Wizards.UI
{
  public class DeveloperStageButton : Button
  {
    public delegate void ClickAction(LoadableStage _stage);

    public TextMeshProUGUI      typeLabel;

    LoadableStage               stage;
    ClickAction                 action;

    protected override void Awake()
    {
      base.Awake();

      activeColour = Color.white;
      unselectedColour = Color.white;
      myText.text = "";
    }

    public void SetStage(LoadableStage _stage, ClickAction _action)
    {
      stage = _stage;

      myText.text = _stage.EditorName;
      typeLabel.text = _stage.Type.ToString();
      typeLabel.color = LoadableStage.GetTypeColor(stage.Type);

      action = _action;
    }

    /// <summary>
    /// Replaces the base text colouring, so the name keeps its type colour whether hovered or not.
    /// Before SetStage it leaves the colour as it is.
    /// </summary>
    protected override void UpdateTextColour()
    {
      if (myText != null && stage != null)
      {
        myText.color = LoadableStage.GetTypeColor(stage.Type);
      }
    }

    protected override void OnClicked()
    {
      base.OnClicked();
      // SetStage must have supplied a callback before any click.
      action(stage);
    }

    protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;
  }
}
