/*
 * Tracks one subscribed Steam Workshop item: its install state, install folder, title and
 * description. The constructor starts the item as Other with an empty folder and then asks Steam
 * for its current state through RefreshInfo. The folder is set only once Steam reports the item
 * installed. It is then used to build a workshop LevelFile and to load mission data for the
 * version check.
 */
using Steamworks;
using Wizards.SaveSystem;

namespace Wizards.Steam
{
    public class SubscribedItem
    {
        public readonly PublishedFileId_t fileId;
        public string folder { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public State state { get; private set; }

        public SubscribedItem (PublishedFileId_t _fileId)
        {
            fileId = _fileId;
            state  = SubscribedItem.State.Other;
            folder = "";
            RefreshInfo();
        }


        public void SetTitleAndDescription (string _title, string _description)
        {
            title       = _title;
            description = _description;
        }


        public void SetFolder (string _folder)
        {
            folder = _folder;
        }

        
        public void RefreshInfo ()
        {
            // The installed bit is tested first, so an installed item becomes Ready even if other
            // bits are set. If GetItemInstallInfo fails, or no tested bit is set, the previous
            // state and folder are kept.
            uint state = SteamUGC.GetItemState(fileId);
            if ((state & (uint) EItemState.k_EItemStateInstalled) > 0)
            {
                if (SteamUGC.GetItemInstallInfo(fileId, out ulong _, out string _folder, folderStringSize, out _))
                {
                    folder = _folder;
                    this.state = State.Ready;
                }
            }
            else if ((state & (uint) (EItemState.k_EItemStateSubscribed | EItemState.k_EItemStateNeedsUpdate)) > 0)
                this.state = State.Subscribed;
            else if ((state & (uint) (EItemState.k_EItemStateDownloading | EItemState.k_EItemStateDownloadPending)) > 0)
                this.state = State.Downloading;
        }


        public enum State { Ready, Downloading, Subscribed, Other }


        /// <summary>
        /// The install folder, which holds the mission's levels and its mission file.
        /// </summary>
        public LevelFile GetLevelDirectory () => new LevelFile(folder, "", LevelFile.LevelType.Workshop);

        /// <summary>
        /// Loads the mission data from the install folder on each call and compares its
        /// workshopFileVersion with SteamManager's.
        /// </summary>
        public bool CompatibleWithCurrentVersion () => SaveManager.LoadMissionDataStatic(GetLevelDirectory()).workshopFileVersion == SteamManager.workshopFileVersion;


        /// <summary>
        /// Maximum path length passed to GetItemInstallInfo for the folder string.
        /// </summary>
        private static readonly uint folderStringSize = 256;
    }
}
