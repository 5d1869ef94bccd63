/*
 * Shows one level-end stat row with a name, a value and an optional badge. SetStat fills the text
 * and activates the badge only when badge text is given. AppearanceRoutine reveals the row, then
 * the value, then any badge, waiting in real time and playing a sound at each step. AppearInstant
 * shows them all at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Wizards.UI
{
    public class LevelEndStatItem : TimedAppearance
    {
        public float valueAppearanceDelay;
        public AudioClip valueAppearanceSound;
        public float badgeAppearanceDelay;
        public AudioClip badgeAppearanceSound;

        [Header("Stat Item")]
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI valueText;
        public CanvasGroup badge;
        public TextMeshProUGUI badgeText;

        public void SetStat(string _name, string _value, string _badge = null)
        {
            nameText.text = _name;
            valueText.text = _value;

            // A null or empty badge deactivates it; that active state later decides whether the
            // badge step runs.
            if ( string.IsNullOrEmpty(_badge) )
            {
                badge.gameObject.SetActive(false);
            }
            else
            {
                badge.gameObject.SetActive(true);
                badgeText.text = _badge;
            }
        }

        public override IEnumerator AppearanceRoutine()
        {
            // The value is hidden by deactivating it, but the badge only by alpha, so the badge's
            // active flag still records whether this row has one.
            valueText.gameObject.SetActive(false);
            badge.alpha = 0f;
            yield return new WaitForSecondsRealtime(appearanceDelay);
            Managers.Sound.PlaySound(appearanceSound, SoundType.Gameplay);
            canvasGroup.alpha = 1f;

            yield return new WaitForSecondsRealtime(valueAppearanceDelay);
            Managers.Sound.PlaySound(valueAppearanceSound, SoundType.Gameplay);
            valueText.gameObject.SetActive(true);

            // If stat item has badge, bring it on now
            if (badge.gameObject.activeSelf)
            {
                yield return new WaitForSecondsRealtime(badgeAppearanceDelay);
                Managers.Sound.PlaySound(badgeAppearanceSound, SoundType.Gameplay);
                badge.alpha = 1f;
            }
        }

        public override void AppearInstant()
        {
            canvasGroup.alpha = 1f;
            valueText.gameObject.SetActive(true);
            // A badge deactivated by SetStat stays invisible even at full alpha, so badgeless rows
            // are unaffected.
            badge.alpha = 1f;
        }
    }
}
