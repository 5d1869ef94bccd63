/*
 * Meta menu button that runs an Action given through AssignAction and can be disabled with
 * SetButtonEnabled. Its background follows visibility, and its border also needs hover. A click
 * with no action assigned logs an error and does nothing else.
 */
using System;

namespace Wizards.UI
{
  public class MetaMenuNextStageButton : Button
  {
    Action action;
    bool buttonEnabled;

    protected override void Awake()
    {
      base.Awake();

      buttonEnabled = true;
    }

    public void AssignAction(Action _action) => action = _action;

    public void SetLabel(string _text)
    {
      if (myText.text != _text)
      {
        myText.text = _text;
      }
    }

    public void SetButtonEnabled(bool _enabled) => buttonEnabled = _enabled;

    protected override void OnClicked()
    {
      base.OnClicked();

      if (action == null)
      {
        Dev.LogError("MetaMenuNextStageButton", name, "clicked, but no action has been assigned!");
        return;
      }

      action();
    }

		protected override bool ShouldBeVisible() => gameObject.activeInHierarchy;

    public override bool IsAvailable() => base.IsAvailable() && buttonEnabled;

    protected override bool ShouldShowBorder() => visible && isHovering;
    protected override bool ShouldShowBackground() => visible;
  }
}
