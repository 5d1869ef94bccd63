/*
 * Menu button whose click goes back, switches menu mode, or runs a code callback, as chosen by
 * actionType. With hasConfirmStep set, the first click only plays the sound and swaps the label to
 * confirmText, and the second click acts. Enabling the button again restores the original label.
 * SetButtonEnabled can also turn availability off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
  public class MainMenuButton : Button
  {
    public enum ButtonAction { Back, MenuMode, Code }
    public delegate void    OnMenuButtonClicked();

    public ButtonAction     actionType = ButtonAction.Code;
    public MenuMode         menuMode;

    public bool             backgroundAlwaysOn;
    public bool             backgroundChangesAlphaOnHover;
    OnMenuButtonClicked     action;
    bool                    buttonEnabled;

    [Tooltip("Cancel button can always be activated by Gamepad B button, even when not hovering")]
    public bool             isCancelButton;

    public bool             hasConfirmStep;

    public string           confirmText;
    bool                    wasClickedOnce;
    string                  defaultText;

    [SerializeField, TextArea]
    string                  contextMessage;

    public bool             borderOnMouseOver;

    public virtual string   ContextMessage => contextMessage;

    protected override void Awake()
    {
      base.Awake();

      buttonEnabled = true;
    }

    /// <summary>
    /// Forces the Code action type, so a Back or MenuMode choice made in the inspector no longer
    /// applies.
    /// </summary>
    public void AssignAction(OnMenuButtonClicked _action)
    {
      actionType = ButtonAction.Code;
      action = _action;
    }

    public void SetLabel(string _text)
    {
      // Skips the write when the label already matches.
      if (myText.text != _text)
      {
        myText.text = _text;
      }
    }

    public void SetButtonEnabled(bool _enabled) => buttonEnabled = _enabled;


    protected override void Update()
    {
      base.Update();

      // The background fades to 0.3 alpha when idle and returns to full alpha on hover.
      if (backgroundChangesAlphaOnHover)
      {
        newBackground.SetAlpha(isHovering ? 1f : 0.3f);
      }

      if (hasConfirmStep && wasClickedOnce)
      {
        // The original label is captured only once, before the first swap, so OnEnable can put it
        // back.
        if(defaultText == null)
        {
          defaultText = myText.text;
        }
        myText.text = confirmText;
      }
    }


    protected override void OnClicked()
    {
      // First click of a confirm step: the sound plays, but base.OnClicked and the action wait for
      // the next click.
      if (hasConfirmStep && !wasClickedOnce)
      {
        PlayClickSound();
        wasClickedOnce = true;
      }
      else
      {
        base.OnClicked();

        if (actionType == ButtonAction.Back)
        {
          MenuHelper.Back();
        }
        else if (actionType == ButtonAction.MenuMode)
        {
          MenuHelper.SetMode(menuMode);
        }
        else if (actionType == ButtonAction.Code)
        {
          if (action == null)
          {
            Dev.LogError("MainMenuButton", name, "clicked, but no action has been assigned!");
            return;
          }

          action();
        }
        else
        {
          // Reached only for a value outside the three enum members, such as one cast from an int.
          Dev.LogError("MainMenuButton", $"Unexpected action type:", actionType);
        }
      }
    }

		protected override void OnEnable()
		{
      // Resets the confirm step each time the button is enabled, so reopening a menu needs two
      // clicks again.
      if (hasConfirmStep)
      {
        wasClickedOnce = false;
        if (defaultText != null)
        {
          myText.text = defaultText;
        }
      }
      base.OnEnable();
    }

		protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;

		public override bool IsAvailable() => base.IsAvailable() && buttonEnabled;
    protected override bool ShouldShowBorder() => borderOnMouseOver && isHovering && clickable;
    /// <summary>
    /// The background shows when the button is clickable, forced on, or fading on hover.
    /// </summary>
    protected override bool ShouldShowBackground() => clickable || backgroundAlwaysOn || backgroundChangesAlphaOnHover;
  }
}
