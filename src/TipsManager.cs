/*
 * Shows a paged list of level tips in a panel. LoadTips replaces the list and, when any tips
 * arrive, puts the panel's starting text in front as entry 0. Update redraws every frame, showing
 * the panel only while the list is non-empty and enabling the prev and next buttons away from the
 * ends. SaveData writes every entry after that first one.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.SaveSystem;

public class TipsManager : MonoBehaviour
{
    [FormerlySerializedAs("tips")] public List<string> thisLevelTips;

    public TMPro.TextMeshProUGUI header;
    public TMPro.TextMeshProUGUI text;
    public TMPro.TextMeshProUGUI count;
    public MenuButton nextButton;
    public MenuButton prevButton;
    [TextArea] public string defaultTip;

    public int tipIndex = 0;

    private string lastLevelFilename;

    public CanvasGroup canvasGroup;
    public RoundedPanel panel;

    // Start is called before the first frame update
    void Start()
    {
        // The panel's initial scene text becomes entry 0 of any tip list loaded later.
        defaultTip = text.text;
        UpdateText();
        Dev.Log("TipsVisible", "on start, canvas", canvasGroup.alpha);
    }

    public void Highlight()
    {
        panel.HasBorder = true;
    }

    public void OnHide()
    {
        Dev.Log("TipsDisable", "disabled");
        panel.HasBorder = false;
    }

    public void NextTip()
    {
        tipIndex++;
        // Wraps around: with 3 tips, index 2 becomes 3 and then 0.
        if (tipIndex >= thisLevelTips.Count)
        {
            tipIndex -= thisLevelTips.Count;
        }

        UpdateText();
    }

    public void PreviousTip()
    {
        tipIndex--;
        if (tipIndex < 0)
        {
            tipIndex += thisLevelTips.Count;
        }

        UpdateText();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateText();
    }

    private void UpdateText()
    {
        if (thisLevelTips.Count > 0)
        {
            if (canvasGroup.alpha != 1)
            {
                Dev.Log("TipsVisible", "UpdateText setting canvas", 1);
            }
            canvasGroup.alpha = 1;
            // The count leaves out entry 0, the default tip, so loading 3 tips shows "3". Entry 0
            // itself shows no page number.
            header.text = (thisLevelTips.Count - 1) + " <color=white>Tips for this level</color>";
            text.text = thisLevelTips[tipIndex];
            count.text = tipIndex.ToString();
            if (tipIndex == 0)
            {
                count.text = "";
            }
            prevButton.shouldBeAvailable = tipIndex > 0;
            nextButton.shouldBeAvailable = tipIndex < thisLevelTips.Count - 1;
        }
        else
        {
            if (canvasGroup.alpha != 0)
            {
                Dev.Log("TipsVisible", "UpdateText setting canvas", 0);
            }
            canvasGroup.alpha = 0;
            prevButton.shouldBeAvailable = false;
            nextButton.shouldBeAvailable = false;
        }
    }

    public void ClearLevelTips()
    {
        thisLevelTips = new List<string>();
        tipIndex = 0;
        Dev.Log("TipsVisible", "ClearLevelTips");
    }

    public void LoadTips(IEnumerable<string> tipsText)
    {
        ClearLevelTips();
        Dev.Log("TipsVisible", "tipsText is", tipsText);
        // Empty input leaves the list empty, which hides the panel on the next redraw.
        if (tipsText.Count() > 0)
        {
            thisLevelTips.Add(defaultTip);
            // Adds through Managers.Tips, not this instance, so the tips land in whichever manager
            // is registered there.
            Managers.Tips.thisLevelTips.AddRange(tipsText);
        }

        UpdateText();
        Dev.Log("TipsVisible", "LoadTips, canvas", canvasGroup.alpha, "tips count", thisLevelTips.Count);
    }

    public void SaveData(IDataBlockRecorder writer)
    {
        writer.StartBlock("Tips");
        // Starts at 1 so the default tip is not saved, only the loaded tips.
        for(int i = 1; i < thisLevelTips.Count; i++)
        {
            writer.WriteLine(thisLevelTips[i]);
        }
        writer.EndBlock();
    }
}
