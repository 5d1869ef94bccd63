/*
 * A clickable photo standing for one mission, bound either to a LoadableStage through SetStage or
 * to a dream LevelFile through SetDreamMission. The owning chapter either calls Show directly or
 * starts showTimer, which Update turns into a Show with sound. Once the photo is shown and the
 * chapter reports finishedDisplaying, Update tracks hover by mouse rect or by gamepad anchor. A
 * hovered photo is enlarged and straightened, and releasing MenuSelect passes the click to the
 * dreams panel or to the chapter select panel.
 */
using System;
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Controls;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.UI;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;


public class MissionPolaroid : MonoBehaviour
{
    public LoadableStage myStage { get; private set; }
    /// <summary>
    /// LevelFile.none marks a polaroid bound to a stage, and PolaroidClicked uses it to decide
    /// where a click goes.
    /// </summary>
    public LevelFile myDreamMission { get; private set; } = LevelFile.none;
    public ManualTimer showTimer = new ManualTimer();
    public GameObject actualPolaroid;
    public TextMeshProUGUI missionName;
    [FormerlySerializedAs("alreadyReachedMission")]
    [FormerlySerializedAs("canBeShown")]
    public bool isCompleted;
    public AudioClip appearSound;
    public RectTransform rectTra { get; private set; }
    private Quaternion tiltedRotation;
    public ChapterLineBehaviour myChapter;
    public GameObject unreachedPhoto;
    public FlashFader flashFader;
    public GameObject starSticker;
    bool isShown;

    /// <summary>
    /// False until Show runs; after that it depends on whether the open menu panel is interactive.
    /// </summary>
    public bool Interactive
    {
        get
        {
            if (!isShown)
                return false;

            return (MenuHelper.GetMode() == MenuMode.dreamSelect && Managers.DreamsPanel.Interactive)
                || MenuHelper.chapterSelectPanel.Interactive;
        }
    }
    
    private void Awake()
    {
        // The authored tilt moves from the root to the visible child, leaving the root rect
        // unrotated. Update swaps the child between this tilt and identity on hover.
        tiltedRotation = transform.rotation;
        transform.rotation = Quaternion.identity;
        actualPolaroid.SetActive(false);
        actualPolaroid.transform.rotation = tiltedRotation;
        rectTra = GetComponent<RectTransform>();
        isShown = false;
    }

    public void Show(bool _playSound = true)
    {
        Dev.Log("NewMissions", missionName.text, "showing");
        actualPolaroid.SetActive(true);
        isShown = true;
        // The flash fade starts only when a sound is played and the mission is completed; every
        // other case turns the fader off at once. Example: Show(false) from the chapter's quick
        // reveal always uses InstantOff.
        bool hideSticker = true;
        if (_playSound)
        {
            Managers.Sound.PlaySound(appearSound);
        }
        else
        {
            hideSticker = false;
            Dev.Log("NewMissions", "off bc no sound");
        }
        
        if (!isCompleted)
        {
            Dev.Log("NewMissions", "off bc not cmoplete");
            hideSticker = false;
            Dev.Log("IncompletePhoto", missionName.text, "isn't complete, turning on overlay");
            // The overlay is switched on here but never switched off in this class.
            unreachedPhoto.SetActive(true);
        }

        if (hideSticker)
        {
            Dev.Log("NewMissions", "startfade");
            flashFader.StartFade();
        }
        else
        {
            flashFader.InstantOff();
        }
    }

    /// <summary>
    /// While most of the animation is still playing, we can transition to the end state in other ways
    /// </summary>
    public void ConvertToDummy()
    {
        // Destroying this component stops its Update and hover logic, leaving the photo object
        // visible as a plain image.
        actualPolaroid.SetActive(true);
        enabled = false;
        Destroy(this);
    }

    public void SetStage(LoadableStage _stage)
    {
        myStage = _stage;
        // Binding a stage clears any dream binding, and SetDreamMission does the reverse, so only
        // one binding is set at a time.
        myDreamMission = LevelFile.none;

        missionName.text = _stage.displayName;
        starSticker.SetActive(ShouldShowStar());
    }

    public void SetDreamMission(LevelFile _folder)
    {
        myStage = null;
        myDreamMission = _folder;

        MissionData data = SaveManager.LoadMissionDataStatic(_folder);
        // A blank saved title leaves the existing label text in place.
        if(!string.IsNullOrWhiteSpace(data.title))
        missionName.text = data.title;
        starSticker.SetActive(ShouldShowStar());
    }

    /// <summary>
    /// Returns true only when every confidence goal of every level in the bound folder was
    /// previously completed. A folder with no levels gives true, and a dream folder that does not
    /// exist gives false.
    /// </summary>
    bool ShouldShowStar()
    {
        LevelFile[] levels;

        if (myStage != null)
        {
            levels = LevelFile.GetLevelFiles(myStage.GetStageBuildingFolder());
        }
        else if (myDreamMission.FolderExists())
        {
            levels = LevelFile.GetLevelFiles(myDreamMission);
        }
        else
        {
            return false;
        }

        foreach (LevelFile level in levels)
        {
            if (Managers.Save.LoadLevelConfidenceGoals(level).Any(g => !Managers.ConfidencePoints.GoalPreviouslyCompleted(level, g)))
                return false;
        }

        return true;
    }

    private void Update() 
    {
        // Fires the delayed reveal once, with sound, then stops the timer so it does not repeat.
        if(showTimer.Complete)
        {
            Show();
            showTimer.Stop();
        }

        // read: let them click on revealed polaroids while the disappear/reveal/mission progress is happening
        bool isHovered = false;

        // The checks are nested so each runs only after the earlier ones pass. Hover is possible
        // only once the chapter has finished its reveal, no screen fade is running and the popup
        // click priority request succeeds.
        if (Interactive && myChapter != null && myChapter.finishedDisplaying)
        if (!Managers.Fade.FadeIsInProgress())
        if (Managers.ClickPriority.Request(ClickPriority.popupPriority))
        {
            // Mouse hover uses the root rect; failing that, the gamepad virtual cursor counts as
            // hovering when its nearest anchor points at this polaroid.
            if (rectTra.Contains(Managers.Input.CursorPosition))
            {
                isHovered = true;
            }
            else
            {
                //Check for the cursor anchor
                MissionPolaroidGamepadAnchor anchor = Managers.VirtualCursor.NearestAnchor as MissionPolaroidGamepadAnchor; 

                //compare that polaroid to this polaroid
                if (anchor != null && anchor.polaroid == this)
                    isHovered = true;
            }
        }


        // isHovered can only be true when myChapter is non-null, so the HoverPolaroid call below
        // always has a chapter.
        if (isHovered)
        {
            //Move to front to show tilt animation in front of other items
            transform.SetAsLastSibling();
            //Move to front of parent to show tilt animation in front of other items
            myChapter.HoverPolaroid(this);

            Managers.Cursor.Set(CursorManager.CursorType.leftClick);

            // The click fires when MenuSelect is released, not when it is pressed.
            if (Managers.Input.ControlUp("MenuSelect"))
            {
                PolaroidClicked();
            }
        }

        // The mission name is visible only while the photo is hovered.
        missionName.enabled = isHovered;
        
        if (isHovered)
        {
            // Hovered photos are drawn 1.8 times larger and upright; otherwise they return to
            // normal size and the tilt saved in Awake.
            actualPolaroid.transform.localScale = Vector3.one * 1.8f;
            actualPolaroid.transform.rotation = Quaternion.identity;
        }
        else
        {
            actualPolaroid.transform.localScale = Vector3.one * 1f;
            actualPolaroid.transform.rotation = tiltedRotation;
        }
    }

    private void PolaroidClicked()
    {
        if(myDreamMission != LevelFile.none)
        {
            Managers.DreamsPanel.MissionPolaroidClicked(this);
        }
        else
        {
            MenuHelper.chapterSelectPanel.MissionPolaroidClicked(this);
        }
    }
}
