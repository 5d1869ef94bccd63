/*
 * Menu button that counts as visible only in dialogue mode while its object is active.
 */
namespace Wizards.UI
{
  public class DialogRatingButton : MainMenuButton
  {
    protected override bool ShouldBeVisible() => Mode.Dialogue() && gameObject.activeInHierarchy;
  }
}
