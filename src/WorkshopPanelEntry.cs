/*
 * A menu entry for one subscribed workshop item. SetSubscribedItem fills the title and
 * description, and Update watches the item's state and reconfigures the play button when the state
 * changes. The same button plays the level when the item is ready and starts a download when it is
 * only subscribed. It is disabled while downloading and in any other state. A second button opens
 * the item's workshop page.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.Steam;
using Wizards.UI;
using Wizards.SaveSystem;
 
public class WorkshopPanelEntry : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
 
    public Image panel;
    public MainMenuButton playButton;
    public MainMenuButton openWorkshopButton;
 
    SubscribedItem item;
 
    /// <summary>
    /// The last state applied to the buttons; null forces the next Update to apply the current
    /// state.
    /// </summary>
    SubscribedItem.State? state;
 
    void Awake ()
    {
        playButton.AssignAction(OnPlayClicked);
        openWorkshopButton.AssignAction(OnOpenWorkshopClicked);
    }
 
    void Update ()
    {
        if(item != null)
        {
            if(item.state != state)
            {
                state = item.state;
                switch(item.state)
                {
                    case SubscribedItem.State.Ready:
                        if(item.CompatibleWithCurrentVersion())
                        {
                            playButton.SetLabel("Play");
                            playButton.AssignAction(OnPlayClicked);
                            playButton.SetButtonEnabled(true);
                        }
                        else
                        {
                            playButton.SetLabel("Play");
                            playButton.SetButtonEnabled(false);
                            // This text replaces the item description until SetSubscribedItem is
                            // called again.
                            description.text = "This mission was made with a different version of Tactical Breach Wizards and is not compatible.";
                            description.color = new Color(1.0f, 0.2f, 0.2f);
                        }
                        break;
                    case SubscribedItem.State.Subscribed:
                        playButton.SetLabel("Download");
                        // Download reuses the play button by swapping its action; the Ready
                        // branch reassigns OnPlayClicked to swap it back.
                        playButton.AssignAction(OnDownloadClicked);
                        playButton.SetButtonEnabled(true);
                        break;
                    case SubscribedItem.State.Downloading:
                        playButton.SetLabel("Downloading...");
                        playButton.SetButtonEnabled(false);
                        break;
                    default:
                        playButton.SetLabel("Play");
                        playButton.SetButtonEnabled(false);
                        break;
                }
            }
        }
    }
 
    public void SetSubscribedItem (SubscribedItem _item)
    {
        item = _item;
        state = null;
 
        title.text = _item.title;
        description.text = _item.description;
    }
 
    public void OnPlayClicked ()
    {
        LevelFile levelFile = item.GetLevelDirectory();
        // Only the first level in the item's folder is loaded, from the callback passed to the
        // menu zoom animation.
        LevelFile toLoad = levelFile.GetFirstLevelInFolder();
 
        MenuHelper.mainMenu.PlayZoomOutIn(delegate {
            Managers.Stage.LoadWorkshopLevel(toLoad);
        });
    }
 
    public void OnDownloadClicked ()
    {
        Managers.Steam.DownloadSubscribedItem(item);
        // Refreshes the item's info so that a changed state reaches Update, which relabels the
        // button.
        item.RefreshInfo();
    }
 
    public void OnOpenWorkshopClicked ()
    {
        Managers.Steam.ShowWorkshopItemPage(item.fileId.ToString());
    }
}
