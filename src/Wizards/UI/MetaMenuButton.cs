/*
 * Meta menu button that runs an assigned callback and carries a corner indicator showing an unread
 * count, an exclamation mark or a new badge. A positive count hides the badge, and showing the
 * badge hides the count. Its background is fully shown while hovered or unavailable and hidden
 * otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

namespace Wizards.UI
{
  public class MetaMenuButton : Button
  {
    public delegate void    OnMenuButtonClicked();

    public bool            backgroundAlwaysOn;
    OnMenuButtonClicked     action;
    bool                    buttonEnabled;

    [SerializeField, TextArea]
    string                  contextMessage;

    public Image countBox;
    public GameObject countObject;
    public TextMeshProUGUI countText;
    public GameObject newBadge;

    public virtual string ContextMessage => contextMessage;

    /// <summary>
    /// Unavailable buttons are coloured white instead of with the base unavailable colour.
    /// </summary>
    protected override Color unavailableColour => Color.white;

    protected override void Awake()
    {
      base.Awake();

      buttonEnabled = true;
    }

    protected override void Update()
    {
      base.Update();

      var alpha = !IsAvailable() || isHovering ? 1f : 0f;
      newBackground.SetAlpha(alpha);
    }

    public void AssignAction(OnMenuButtonClicked _action) => action = _action;

    public void SetLabel(string _text)
    {
      if (myText.text != _text)
      {
        myText.text = _text;
      }
    }

    public void SetUnreadCount(int value)
    {
      countText.text = value.ToString();
      // The text is written even for zero, but the count object shows only for a positive value.
      // For example, 3 shows "3" and hides the new badge.
      if (value > 0)
      {
        countObject.SetActive(true);
        newBadge.SetActive(false);
      }
      else
      {
        countObject.SetActive(false);
      }
    }

    public void ShowNewBadge(bool _show)
    {
      if (_show)
      {
        countObject.SetActive(false);
      }

      newBadge.SetActive(_show);
    }

    public void SetImportantIcon(bool _enabled)
    {
      if (_enabled)
      {
        // Reuses the count box to show "!" instead of a number. Passing false hides the box
        // whatever it was showing.
        countText.text = "!";
        countObject.SetActive(true);
      }
      else
      {
        countObject.SetActive(false);
      }
    }

    public void SetButtonEnabled(bool _enabled) => buttonEnabled = _enabled;

    protected override void OnClicked()
    {
      base.OnClicked();

      if (action == null)
      {
        Dev.LogError("MetaMenuButton", name, "clicked, but no action has been assigned!");
        return;
      }

      action();
    }

		protected override bool ShouldBeVisible() => gameObject.activeInHierarchy;

    public override bool IsAvailable() => base.IsAvailable() && buttonEnabled;

    protected override bool ShouldShowBorder() => visible && isHovering;
  }
}
