/*
 * Dialogue settings button that runs a callback assigned through AssignAction; with none assigned,
 * a click only logs an error. Its visibility depends only on the object being active.
 */
namespace Wizards.UI
{
  public class DialogSettingButton : Button
  {
    public delegate void OnButtonClicked();
    OnButtonClicked action;

    protected override void Awake() => base.Awake();

    public void AssignAction(OnButtonClicked _action) => action = _action;

    protected override void OnClicked()
    {
      base.OnClicked();
      if (action == null)
      {
        Dev.LogError("DialogSettingButton", name, "clicked, but no action has been assigned!");
        return;
      }

      action();
    }

    protected override bool ShouldBeVisible() => gameObject.activeInHierarchy;
  }
}
