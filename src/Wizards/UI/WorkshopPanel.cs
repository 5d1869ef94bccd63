/*
 * Shows the player's subscribed Steam Workshop levels as a list of entries, or a status message in
 * their place. Each activation, and each return from the Steam overlay, starts a refresh
 * coroutine. The coroutine clears the list, requests subscribed item info, waits until that
 * request is no longer busy, then builds one entry per item. pendingWorkshopRefresh blocks
 * overlapping refreshes and keeps the panel showing "Loading..." while one runs.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Wizards.Steam;

namespace Wizards.UI
{
    public class WorkshopPanel : AbstractMenuPanel
    {
        [Header("Prefabs")]
        public GameObject customLevelEntryPrefab;

        [Header("Workshop Level Panel")]
        public TextMeshProUGUI workshopMessage;
        public MainMenuButton openWorkshopButton;
        public GameObject workshopList;
        public Transform workshopItemPanel;

        bool pendingWorkshopRefresh = false; // because it fails if we don't wait long enough

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.workshopLevels;
        }

        private void Awake()
        {
            openWorkshopButton.AssignAction(OnOpenWorkshopClick);
            pendingWorkshopRefresh = false;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();
            StartCoroutine(RefreshLevelsRoutine());
        }

        protected override void UpdatePanel()
        {
            // The overlay being open last frame but closed now means it has just closed.
            if (Managers.InGameMenu.overlayOpenLastFrame && !Managers.Steam.overlayOpen)
            {
                // we might have come back from a steam overlay, the list needs an update
                StartCoroutine(RefreshLevelsRoutine());
            }
            bool showMessage = false;
            // Message precedence is not connected, then loading, then no subscriptions; when none
            // of these applies, the list is shown instead.
            if (!Managers.Steam.initialized)
            {
                workshopMessage.text = "Not connected to Steam.";
                showMessage = true;
            }
            else if (pendingWorkshopRefresh || Managers.Steam.WorkshopBusy)
            {
                workshopMessage.text = "Loading...";
                showMessage = true;
            }
            else if (Managers.Steam.subscribedItems.Count <= 0)
            {
                workshopMessage.text = "No Subscribed Workshop Levels.";
                showMessage = true;
            }

            workshopMessage.gameObject.SetActive(showMessage);
            workshopList.SetActive(!showMessage);

            // The button that opens the Workshop shows only while Steam is initialized.
            openWorkshopButton.gameObject.SetActive(Managers.Steam.initialized);
        }

        public void OnOpenWorkshopClick()
        { 
            Managers.Steam.OpenWorkshopHub();
        }

        IEnumerator RefreshLevelsRoutine()
        {
            // A refresh already in progress makes a new one end at once.
            if (pendingWorkshopRefresh) yield break;

            pendingWorkshopRefresh = true;
            Dev.DestroyChildren(workshopItemPanel);
            Managers.Steam.GetSubscribedItemInfo();
            // One frame passes before the busy flag is first polled.
            yield return null;
            while (Managers.Steam.subscribedItemsBusy)
            {
                yield return null;
            }
            GenerateWorkshopLevelList();
            pendingWorkshopRefresh = false;
        }

        private void GenerateWorkshopLevelList()
        {
            // Clears again before building, so only entries from this refresh remain.
            Dev.DestroyChildren(workshopItemPanel);
            foreach (SubscribedItem item in Managers.Steam.subscribedItems)
            {
                var workshopPanelObj = Instantiate(customLevelEntryPrefab, workshopItemPanel);
                var workshopPanel = workshopPanelObj.GetComponent<WorkshopPanelEntry>();
                workshopPanel.SetSubscribedItem(item);
            }
        }
    }
}
