/*
 * Toggle button whose check image follows isChecked every frame, with an optional dimmed sprite
 * for checked but unavailable boxes. A click flips the state and then calls an optional callback
 * with the button, so the callback sees the new value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
  public class CheckboxButton : Button
  {
    public Image    checkImage;
    public Sprite   uncheckedSprite;
    public Sprite   checkedSprite;
    public Sprite   inactiveCheckedSprite;
		/// <summary>
		/// Not saved with the object; setting it false makes IsAvailable report false.
		/// </summary>
		[NonSerialized]
    public bool     interactible = true;

    public bool     isChecked;

    Action<CheckboxButton> additionalAction;

    protected override void Awake()
    {
      base.Awake();
      // Every box starts unchecked at Awake, whatever value was saved in the inspector.
      isChecked = false;
    }

    protected override void Update()
    {
      base.Update();

      UpdateSprite();
    }

    protected override void OnClicked()
    {
      base.OnClicked();
      isChecked = !isChecked;

      additionalAction?.Invoke(this);
    }

    public void AssignAdditionalClickAction(Action<CheckboxButton> _action) => additionalAction = _action;

    protected override bool ShouldBeVisible() => (Mode.AnyMenu() || Mode.Dialogue()) && gameObject.activeInHierarchy;

		public override bool IsAvailable() => base.IsAvailable() && interactible;

    void UpdateSprite()
    {
      if (isChecked)
      {
        // Falls back to checkedSprite when no inactive sprite is assigned.
        if (inactiveCheckedSprite != null && !IsAvailable())
        {
          checkImage.sprite = inactiveCheckedSprite;
        }
        else
        {
          checkImage.sprite = checkedSprite;
        }
      }
      else { checkImage.sprite = uncheckedSprite; }
    }
  }
}
