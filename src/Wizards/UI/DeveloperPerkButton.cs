/*
 * Checkbox that toggles whether one perk is acquired. Update copies the perk manager's state into
 * isChecked before the base draws the sprite. A click acquires or drops the perk, saves progress,
 * then runs the optional extra callback.
 */
using System;
using TMPro;
using UnityEngine;
using Wizards.Perks;

namespace Wizards.UI
{
  public class DeveloperPerkButton : CheckboxButton
  {
    CharacterPerk                 perk;
    Action<CharacterPerk>         extraAction;

    public GameObject             campaignLabel;

    public void SetPerk(CharacterPerk _perk, Action<CharacterPerk> _extraAction = null)
    {
      perk = _perk;
      myText.text = _perk.displayName;
      // Ability perks get a label of the form ability name, colon, perk name.
      if (_perk as AbilityPerk is AbilityPerk abilityPerk)
      {
        myText.text = $"{abilityPerk.ApplicableAbility.displayName}: {myText.text}";
      }
      extraAction = _extraAction;

      if (_perk is ProgressPerk)
      {
        campaignLabel.SetActive(true);
      }
      else
      {
        campaignLabel.SetActive(false);
      }
    }

    protected override void Update()
    {
      if (perk != null)
      {
        // Copying from the manager each frame replaces the flip done in CheckboxButton.OnClicked,
        // so the drawn state follows the manager.
        isChecked = Managers.Perks.IsAcquired(perk);
      }

      base.Update();
    }

    protected override void OnClicked()
    {
      base.OnClicked();

      if (perk != null)
      {
        // Acts on the manager's current state, not on isChecked, which the base click has just
        // flipped.
        if (Managers.Perks.IsAcquired(perk)) { Managers.Perks.UnacquirePerk(perk); }
        else { Managers.Perks.AcquirePerk(perk); }

        Managers.Save.SaveProgressData();

        extraAction?.Invoke(perk);
      }
    }

    protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;
  }
}
