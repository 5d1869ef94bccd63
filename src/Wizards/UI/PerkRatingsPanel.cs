/*
 * Lets the player rate a character's abilities and perks, optionally type feedback, and then send
 * or skip it, which completes the stage. Choosing a character adds one rating button per ability
 * that has purchasable perks and restarts a two-step animation: a delay timer, then a transition
 * timer that fades and slides the ability list in. Choosing an ability, or null for innate perks,
 * fills the perk list. Ratings sit in two dictionaries, perks keyed by perk and abilities keyed by
 * string together with their owner. Each update turns their contents and the typed text into the
 * commit label and the rewind button's visibility. Commit opens a confirmation popup whose OK
 * button sends analytics and feedback only when present, then completes the stage.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Wizards.Perks;
using Wizards.SaveSystem;

namespace Wizards.UI
{
    /// <summary>
    /// Pairs a rating with the character who owns the rated ability, so per-character counts can be
    /// taken from a dictionary keyed only by a string.
    /// </summary>
    public struct AbilityRating
    {
        public readonly People.CharacterNames owner;
        public readonly PerkRatings rating;
        
        
        public AbilityRating(People.CharacterNames _owner, PerkRatings _rating)
        {
            owner = _owner;
            rating = _rating;
        }
    }

    public class PerkRatingsPanel : AbstractPerksPanel
    {
        [Header("Perks Scene Menu Configuration")]
        public GameObject perkAbilityButtonPrefab;
        
        private CanvasGroup mainCanvasGroup;
        private CanvasGroup abilityListCanvasGroup;

        public GameObject perkPanel;
        public GameObject perkList;
        public GameObject noPerksMessage;

        public GameObject confirmPopup;
        public TextMeshProUGUI confirmTitle;
        public MainMenuButton confirmOKButton;
        public MainMenuButton confirmCancelButton;
        
        public TMP_InputField abilityInput;
        public TMP_InputField perkInput;
        
        [FormerlySerializedAs("abilityButtonMovement")]
        public AnimationCurve perksBreakdownMoveCurve;
        public AnimationCurve perksBreakdownFadeCurve;
        public float abilityButtonMovementDistance;
        public float abilityButtonMovementDuration;
        public float abilityButtonMovementDelay;

        /// <summary>
        /// The delay timer runs first. When it reports ready, UpdatePanel starts the transition
        /// timer, whose progress drives both the fade and the slide.
        /// </summary>
        public EggTimer perksBreakdownTransitionDelay = new EggTimer(0f);
        public EggTimer perksBreakdownTransition = new EggTimer(0f);
        
        private float abilityButtonMovementTimeRemaining;
        private LayoutGroup abilityListLayout;
        public float delayBetweenCharacters;

        /// <summary>
        /// An entry whose value is none counts as unrated everywhere below, the same as a missing
        /// entry.
        /// </summary>
        public Dictionary<CharacterPerk, PerkRatings> perkRatings { get; private set; } = new();
        
        public Dictionary<string, AbilityRating> abilityRatings { get; private set; } = new();

        private AbilitySO selectedAbility;

        public float perksByAbilityTransitionDuration => abilityButtonMovementDelay + abilityButtonMovementDuration;
        public bool noTabSelected { get; private set; }
            
        /// <summary>
        /// Recomputed on every update as the opposite of inPerksScene, so perks can only be changed
        /// inside the perks scene.
        /// </summary>
        private bool perksReadOnly;

        public bool inPerksScene { get; set; }
        public override bool PerksReadOnly => perksReadOnly;

        /// <summary>
        /// Keeps the base activation, which wipes the ratings, from running more than once.
        /// </summary>
        private bool alreadyActivated;

        private List<PerkRatingAbilityButton> abilityButtons = new();

        public bool TimeShouldProgress => Managers.InGameMenu.MenuMode == MenuMode.perkRatings;

        public List<Color> ratingColors;

        public AudioClip rotateSound;
        public AudioClip perkPanelSound;
        
        protected override GameObject PerkCharacterButtonPrefab => perkCharacterButtonPrefab;

        /// <summary>
        /// True as soon as any entry holds a value other than none. Empty dictionaries, or
        /// dictionaries holding only none, count as no ratings.
        /// </summary>
        private bool AnyRatings => perkRatings.Values.Any( _r => _r != PerkRatings.none) || abilityRatings.Values.Any( _r => _r.rating != PerkRatings.none);
        /// <summary>
        /// Whitespace-only text counts as no feedback.
        /// </summary>
        private bool AnyFeedback => !string.IsNullOrWhiteSpace(abilityInput.text) || !string.IsNullOrWhiteSpace(perkInput.text); 


        /// <summary>
        /// Index 0 is the fallback colour. For example, with 4 colours, rating 2 returns
        /// ratingColors[2], while ratings 0, 4 or higher, or negative all return ratingColors[0].
        /// </summary>
        public Color GetRatingColor(PerkRatings rating)
        {
            var ratingInt = (int)rating;
            if (ratingInt > 0 && ratingInt < ratingColors.Count)
            {
                return ratingColors[(int)rating];
            }

            return ratingColors[0];
        }

        public string GetCharacterRatingString(People.CharacterNames _character)
        {
            // Counts only entries for this character that have a real rating. Abilities are
            // matched through the owner stored with the rating; perks are matched through their
            // applicable character.
            int abiltiesRated = abilityRatings.Values.Where(entry => entry.rating != PerkRatings.none && entry.owner == _character).Count();
            int perksRated = perkRatings.Where(entry => entry.Key.ApplicableCharacter == _character && entry.Value != PerkRatings.none).Count();
            return Dev.CountStringPluralised(abiltiesRated, "ability", "abilities")
                + " rated\n" + Dev.CountStringPluralised(perksRated, "perk")
                + " rated";
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.perkRatings;
        }

        protected override void Awake()
        {
            base.Awake();
            abilityButtonMovementTimeRemaining = 0;
            alreadyActivated = false;
            mainCanvasGroup = GetComponentInChildren<CanvasGroup>();
            abilityListCanvasGroup = perksByAbilityList.GetComponent<CanvasGroup>();
            confirmPopup.SetActive(false);
            confirmOKButton.AssignAction(OnConfirmOKClick);
            confirmCancelButton.AssignAction(OnConfirmCancelClick);
            
            abilityListLayout = perksByAbilityList.GetComponent<LayoutGroup>();
        }

        /// <summary>
        /// Later activations keep the dictionaries and the typed text. They only reset the tab
        /// selection and refresh the scene's costumes.
        /// </summary>
        public override void OnActivatePanel()
        {
            // This is unique to perk ratings - doing a normal OnActivatePanel wipes the ratings so we don't want that
            if (alreadyActivated)
            {
                ClearPerkAbility();
                
                if (sceneCharacters != null)
                {
                    sceneCharacters.UpdateAllCostumes();
                }
            }
            else
            {
                base.OnActivatePanel();
                alreadyActivated = true;
            }
        }

        /// <summary>
        /// Runs the base setup, then clears the tab selection so that the perk list starts hidden
        /// and no ability is selected.
        /// </summary>
        protected override void InitializePerksPanel()
        {
            base.InitializePerksPanel();
            
            // clear our tab selection to repeat opening and closing
            ClearPerkAbility();
        }
        

        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            perksReadOnly = !inPerksScene;
            
            // Any real rating or any non-blank text counts as feedback. This decides the commit
            // label and whether rewind is offered.
            var anyFeedback = AnyRatings || AnyFeedback;
            perkCommitButton.gameObject.SetActive(true);
            perkBackButton.gameObject.SetActive(false);
            
            // we allow the player to skip rating the perks
            perkCommitButton.SetButtonEnabled(true);

            // Rewind is shown only when there is something for it to clear.
            perkRewindButton.SetButtonEnabled(anyFeedback);
            perkRewindButton.gameObject.SetActive(anyFeedback);

            (perkCommitButton.myText as TextMeshProUGUI).text = anyFeedback ? "Send Ratings" : "Skip Rating";

            // xVal becomes the left padding of the ability list. It stays 0 unless the transition
            // is ticking; for example, a distance of 200 with a move-curve value of 0.5 gives 100
            // pixels of padding.
            float xVal = 0;
            // When the delay timer reports ready, the slide transition starts and the panel sound
            // plays.
            if (perksBreakdownTransitionDelay.PingIfReady())
            {
                perksBreakdownTransition.Start();
                Managers.Sound.PlaySound(perkPanelSound, SoundType.Gameplay);
            }

            // There are three states: before the transition starts the list is invisible; while it
            // ticks it fades and slides; once it has finished it is fully opaque with no padding.
            if (!perksBreakdownTransition.started)
            {
                abilityListCanvasGroup.alpha = 0f;
            }
            else if (perksBreakdownTransition.Ticking)
            {
                abilityListCanvasGroup.alpha = perksBreakdownFadeCurve.Evaluate( perksBreakdownTransition.FractionProgressed );
                // The move curve is sampled by the fraction remaining, while the fade curve uses
                // the fraction already done.
                xVal = abilityButtonMovementDistance * perksBreakdownMoveCurve.Evaluate(perksBreakdownTransition.FractionRemaining);
                perksBreakdownTransition.PingIfReady();
            }
            else
            {
                abilityListCanvasGroup.alpha = 1f;
            }
            abilityListLayout.padding = new RectOffset(Mathf.RoundToInt(xVal), 0, 0, 0);
            
            // Both groups stop taking input while the confirmation popup is open, so ratings can't
            // change behind it.
            mainCanvasGroup.interactable = !confirmPopup.activeInHierarchy;
            abilityListCanvasGroup.interactable  = !confirmPopup.activeInHierarchy;
        }

        public override void SelectPerkCharacter(People.CharacterNames _character)
        {
            // The previous character is kept so that the animation restarts only when the
            // selection actually changes.
            var oldPerkCharacter = selectedCharacter;
            base.SelectPerkCharacter(_character);

            if (selectedCharacter != People.CharacterNames.None)
            {
                var characterAbilities = Managers.Perks.GetCharacterAbilitiesWithPurchasablePerks(_character);
                // The tracking list is reset, so it holds only the buttons made for the current
                // character.
                abilityButtons.Clear();
                foreach (var ability in characterAbilities)
                {
                    var button = Instantiate(perkAbilityButtonPrefab, perksByAbilityList.transform)
                        .GetComponentInChildren<PerkRatingAbilityButton>();
                    button.AssignAbility(ability, _character);
                    abilityButtons.Add(button);
                }
            }


            // clear perk selection
            ClearPerkAbility();
            if (oldPerkCharacter != selectedCharacter)
            {
                StartPerkBreakdownTransition();
            }
        }

        public bool AbilityIsSelected(AbilitySO _ability)
        {
            if (noTabSelected)
            {
                return false;
            }

            return selectedAbility == _ability;
        }

        private void ClearPerkAbility()
        {
            // clear tab selection
            noTabSelected = true;
            
            // dont show the list of perks again
            perkPanel.gameObject.SetActive(false);
            HideAbilityInfo();
        }

        /// <summary>
        /// Restarts the delay and stops any running slide, so the list hides until the delay fires
        /// again. The rotate sound plays only if the delay had been started before, so not on the
        /// first selection.
        /// </summary>
        private void StartPerkBreakdownTransition()
        {
            if (perksBreakdownTransitionDelay.started)
            {
                Managers.Sound.PlaySound(rotateSound, SoundType.Gameplay);
            }
            perksBreakdownTransitionDelay.Start();
            perksBreakdownTransition.Stop();
        }

        public void DeselectAbility()
        {
            noTabSelected = true;
            HideAbilityInfo();
        }

        /// <summary>
        /// A null ability stands for the character's innate perks, shown under the title "Charms"
        /// together with the character's info.
        /// </summary>
        public void SelectPerkAbility(AbilitySO _ability)
        {
            noTabSelected = false;
            selectedAbility = _ability;
       
            IEnumerable<CharacterPerk> perks;

            if (_ability == null)
            {
                ShowCharacterInfo(selectedCharacter);
                perkPanelTitle.text = "Charms";
                perks = Managers.Perks.GetInnateCharacterPerks(selectedCharacter);
            }
            else
            {
                ShowAbilityInfo(_ability);
                perkPanelTitle.text = perkWord;
                perks = Managers.Perks.GetAbilityPerks(selectedCharacter, _ability);
            }

            // The perk panel stays hidden when the selected tab has no perks at all.
            perkPanel.gameObject.SetActive( perks.Any() );
            var orderedPerkList =
                perks.OrderBy(perk => !perk.PrereqsFulfilled(false)); // fulfilled perks before unfulfilled
            
            perkList.transform.DestroyChildren();
            foreach (var perk in orderedPerkList)
            {
                // Perks marked hide-until-unlocked are listed only once they are acquired; all
                // other perks are always listed.
                if (Managers.Perks.IsAcquired(perk, false) || !perk.hideUntilUnlocked)
                {
                    var perkButton = Instantiate(perkButtonPrefab, perkList.transform).GetComponent<PerkPurchaseButton>();
                    perkButton.AssignPerk(perk);
                }
                
            }
        }

        /// <summary>
        /// Only opens the confirmation popup and sets its wording; the sending happens in
        /// OnConfirmOKClick.
        /// </summary>
        public override void OnPerkCommitClick()
        {
            var anyFeedback = AnyRatings || AnyFeedback;
            confirmTitle.text = anyFeedback ? "Send Ratings?" : "Skip Rating?";
            confirmOKButton.myText.text = anyFeedback ? "Send" : "Skip";
            
            confirmPopup.SetActive(true);
            Managers.InGameMenu.MenuBack();
        }
        
        public void OnConfirmOKClick()
        {
            // Ratings and text are sent independently: ratings alone send only the analytics
            // event, while text alone sends the feedback report with both dictionaries included.
            // The stage completes in every case, so choosing Skip also ends it.
            if (AnyRatings)
            {
                SendPerkRatingEvent();
                
            }

            if (AnyFeedback)
            {
                Managers.Feedback.SendPerkRatingFeedback(abilityInput.text, perkInput.text, abilityRatings, perkRatings);
            }

            Managers.Stage.CompleteStage();
        }

        public void OnConfirmCancelClick()
        {
            // Closing the popup makes both canvas groups interactable again on the next update.
            confirmPopup.SetActive(false);
        }

        /// <summary>
        /// Splits the perk and ability ratings into liked, loved and disliked lists, dropping any
        /// other value such as none. Each list is sorted by name so that the event's contents don't
        /// depend on dictionary enumeration order.
        /// </summary>
        private void SendPerkRatingEvent()
        {
            List<CharacterPerk> liked = new List<CharacterPerk>();
            List<CharacterPerk> loved = new List<CharacterPerk>();
            List<CharacterPerk> disliked = new List<CharacterPerk>();

            foreach (var entry in perkRatings)
            {
                if (entry.Value == PerkRatings.liked )
                {
                    liked.Add(entry.Key);
                } 
                else if (entry.Value == PerkRatings.loved )
                {
                    loved.Add(entry.Key);
                } 
                else if (entry.Value == PerkRatings.disliked )
                {
                    disliked.Add(entry.Key);
                } 
            }
            
            liked.Sort((a, b) => a.SaveName.CompareTo(b.SaveName));
            loved.Sort((a, b) => a.SaveName.CompareTo(b.SaveName));
            disliked.Sort((a, b) => a.SaveName.CompareTo(b.SaveName));

            List<string> likedAbilities = new List<string>();
            List<string> lovedAbilities = new List<string>();
            List<string> dislikedAbilities = new List<string>();

            foreach (var entry in abilityRatings)
            {
                if (entry.Value.rating == PerkRatings.liked )
                {
                    likedAbilities.Add(entry.Key);
                } 
                else if (entry.Value.rating == PerkRatings.loved )
                {
                    lovedAbilities.Add(entry.Key);
                } 
                else if (entry.Value.rating == PerkRatings.disliked )
                {
                    dislikedAbilities.Add(entry.Key);
                } 
            }
            
            likedAbilities.Sort();
            lovedAbilities.Sort();
            dislikedAbilities.Sort();
            
            Managers.Analytics.PerkRatingsEvent(liked, loved, disliked, likedAbilities, lovedAbilities, dislikedAbilities);
        }

        /// <summary>
        /// Clears both dictionaries and both text fields. After this, AnyRatings and AnyFeedback
        /// are false, so the commit button turns back into "Skip Rating" and rewind hides.
        /// </summary>
        public override void OnPerkRewindClick()
        {
            perkRatings.Clear();
            abilityRatings.Clear();
            abilityInput.text = "";
            perkInput.text = "";
        }

    }
}
