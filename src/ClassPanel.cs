/*
 * Drives a portrait panel for one assigned wizard. Each frame it shows or hides the panel, swaps
 * the class art and dims the mana and action groups when no ability is usable, and redraws the
 * mana pips and action count. SetPerson must be called before the panel shows anything, because
 * Update hides it while no wizard is assigned. Hovering the portrait claims click priority. On an
 * unselected wizard a release selects it; on the selected wizard a release recentres the camera,
 * and holding the select control fills the perks button until the quick perks menu opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;
using Wizards.People;
using Wizards.UI;
using Wizards.Interactive;
using Wizards.Controls;

public class ClassPanel : MonoBehaviour
{
    // exposed references
    public Image classImage;
    public TextMeshProUGUI actionsText;
    public GameObject actionsPanelContents;
    public GameObject movesAvailable;

    public CanvasGroup manaGroup;
    public CanvasGroup actionsGroup;

    public List<ManaPip> manaPips = new List<ManaPip>();

    /// <summary>
    /// Alpha applied to both the mana and action groups when the wizard has no usable ability or
    /// the game is not in play mode.
    /// </summary>
    public float manaAlphaWhenUnusable;

    public CanvasGroup canvasGroup;

    // central
    public Wizard myPerson;
    
    // progress
    float normalPortraitAlpha;

    // cache
    private RectTransform rectTra;
    public ViewPerksButton viewPerksButton;

    /// <summary>
    /// Seconds the select control must be held over the selected wizard's portrait. Progress is
    /// elapsed time divided by this, so 0.325 s held gives 0.5.
    /// </summary>
    public float holdForPerksTime = 0.65f;

    /// <summary>
    /// Accumulated hold time. It goes back to zero on every frame the hold is not in progress, and
    /// again after the menu opens.
    /// </summary>
    float buttonHeldFor = 0;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        rectTra = GetComponent<RectTransform>();
        // Pip order is reversed once here, so index 0 in UpdateManaPips refers to what was the
        // last pip in the assigned list.
        manaPips.Reverse();
        // The portrait's starting alpha is stored so Update can restore it each frame after the
        // hover highlight raises it to 1.
        normalPortraitAlpha = classImage.color.a;

        StopManaAnimation();
    }

    public void SetPerson(Wizard _newPerson)
    {
        myPerson = _newPerson;
        viewPerksButton.SetClass(myPerson.classSO);
    }

    void Update()
    {
        // All three conditions are checked every frame. If any fails, the panel is only faded out
        // through alpha, so the object stays active and Update keeps running to show it again
        // later.
        if (Managers.UI.on && Managers.Control.CanSelectWizardsAndAbilities() && myPerson != null)
        {
            // For one specific display name, the panel's RectTransform is sent through the message
            // manager on every visible frame.
            if(myPerson.displayName == "Dream Dall")
            {
                Managers.Message.SendMessage("DreamDallClassPanel", GetComponent<RectTransform>());
            }
            
            SetVisibility(true);

            // Full art and full opacity need both a usable ability and game mode; otherwise the
            // inactive class image and the dimmed alpha are used.
            if (myPerson.AnyAbilitiesAvailable() && Mode.Game())
            {
                classImage.sprite = myPerson.classSO.classPanelImage;
                manaGroup.alpha = 1.0f;
                actionsGroup.alpha = 1.0f;
            }
            else
            {
                classImage.sprite = myPerson.classSO.classPanelInactiveImage;
                manaGroup.alpha = manaAlphaWhenUnusable;
                actionsGroup.alpha = manaAlphaWhenUnusable;
            }

            UpdateManaPips();
            actionsText.text = Dev.CountStringPluralised(myPerson.actionPointsRemaining, "Action");

            // The actions block and the move indicator each appear only while their counts are
            // above zero.
            actionsPanelContents.ChangeActive(myPerson.actionPointsRemaining > 0);
            movesAvailable.ChangeActive(myPerson.moveAbility.UsesRemaining > 0);
            
            // Reset to the stored alpha every frame; the unselected-hover branch below may raise
            // it to 1 for this frame only.
            classImage.SetAlpha(normalPortraitAlpha);

            bool _cursorIsWithin = Dev.MouseWithinRecTra(rectTra);
            bool _personIsSelected = myPerson == Managers.Control.GetSelectedWizard();
            bool _viewPerkButtonActive = false;
            bool _mouseDelta = false;

            // Cursor and click handling run only while the mouse is inside this panel's rect.
            // Otherwise the perks button is hidden and the hold timer resets below.
            if (_cursorIsWithin)
            {
                Managers.Cursor.Set(CursorManager.CursorType.action);
                if (_personIsSelected)
                {
                    Dev.Log("PerkView", "isfull");
                    // Portrait clicks go through the click-priority arbiter, so input is handled
                    // here only when portraitSelectPriority wins the request.
                    if ( Managers.ClickPriority.Request( Wizards.Controls.ClickPriority.portraitSelectPriority ) )
                    {
                        _viewPerkButtonActive = true;
                        Dev.Log("PerkView", "priority req passed, viewPerksButton active?", viewPerksButton.gameObject.activeInHierarchy);
                        // A release reselects the already selected wizard and recentres the camera
                        // on it. While the control is still down, the frame counts toward the
                        // perks hold.
                        if (Managers.Input.ControlUp("MenuSelect"))
                        {
                            Dev.Log("PerkView", "clicked");
                            Managers.Control.SelectWizard(myPerson, true, false, true);
                            Managers.Camera.SetCameraLookPosition(myPerson.transform.position, false);
                        }
                        else if(Managers.Input.ControlIsPressed("MenuSelect"))
                        {
                            _mouseDelta = true;
                        }
                    }
                    else
                    {
                        Dev.Log("PerkView", "priority req failed, prio is", Managers.ClickPriority.Current);
                    }
                }
                else
                {
                    // For an unselected wizard, hovering shows its name and description and fully
                    // lights the portrait. The select sound plays only when the selected wizard
                    // actually changes.
                    if (Managers.ClickPriority.Request(Wizards.Controls.ClickPriority.portraitSelectPriority))
                    {
                        Managers.UI.ShowInfoPanel(myPerson.displayName, myPerson.description);
                        classImage.SetAlpha(1f);
                        if (Managers.Input.ControlUp("MenuSelect"))
                        {
                            if (myPerson != Managers.Control.GetSelectedWizard())
                            {
                                Managers.Sound.PlaySound(Managers.Sound.selectWizard);
                            }
                            Managers.Control.SelectWizard( myPerson, true, false, true );
                        }
                    }
                }
            }

            // Set every frame, so the perks button shows only while the selected wizard's portrait
            // is hovered with priority granted.
            viewPerksButton.gameObject.SetActive(_viewPerkButtonActive);
            if(_mouseDelta)
            {
                Dev.Log("PerkHold", "WhileHeld");
                buttonHeldFor += Time.deltaTime;
                float progress = buttonHeldFor / holdForPerksTime;

                viewPerksButton.SetProgress(progress);

                // Opening the menu resets the timer, so keeping the control held starts a fresh
                // hold from zero.
                if(progress >= 1f)
                {
                    Dev.Log("PerkHold", "holdTimer complete");
                    Managers.Sound.PlaySound(Managers.Sound.typeWriterDing);
                    Managers.InGameMenu.quickPerksPanel.launchWithCharacter = myPerson.classSO.character;
                    Managers.InGameMenu.LaunchInMode(MenuMode.quickPerks, true);
                    buttonHeldFor = 0f;
                }
            }
            else
            {
                buttonHeldFor = 0f;
                viewPerksButton.SetProgress(0f);
            }
        }
        else
        {
            Dev.Log("ClassPanelHide", "turn state", Managers.Turn.state);
            SetVisibility(false);
        }
    }

    /// <summary>
    /// Fills pips from index 0. Each mana point below the last pip shows a normal pip; when mana
    /// reaches the pip count, the last pip switches to a count display, and the pips after the mana
    /// value are emptied. With 5 pips and 3 mana, pips 0 to 2 are normal and 3 to 4 are empty. With
    /// 7 mana, pips 0 to 3 are normal, pip 4 shows 7, and the empty loop starts at 7, so it runs
    /// zero times.
    /// </summary>
    void UpdateManaPips()
    {
        if (myPerson.mana > 0)
        {
            for (int i = 0; i < myPerson.mana; i++)
            {
                if (i < (manaPips.Count - 1))
                {
                    manaPips[i].BeNormal();
                }
                else
                {
                    manaPips[i].BeCount(myPerson.mana);
                    break;
                }
            }

            for (int i = myPerson.mana; i < manaPips.Count; i++)
            {
                manaPips[i].BeEmpty();
            }
        }
        else
        {
            // Zero or negative mana empties every pip.
            for (int i = 0; i < manaPips.Count; i++)
            {
                manaPips[i].BeEmpty();
            }
        }
    }

    public void StopManaAnimation()
    {
        for (int i = 0; i < manaPips.Count; i++)
        {
            manaPips[i].GetComponent<ManaPip>().instant = true;
        }
    }

    /// <summary>
    /// Only alpha changes; the GameObject's active state is left as it is.
    /// </summary>
    void SetVisibility(bool _vis)
    {
        if (_vis)
        {
            canvasGroup.alpha = 1.0f;
        }
        else
        {
            canvasGroup.alpha = 0.0f;
        }
    }
}
