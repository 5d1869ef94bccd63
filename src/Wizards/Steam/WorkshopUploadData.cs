/*
 * Holds what a Workshop upload needs: title, description, content folder and screenshot bytes. The
 * file ID starts null and is filled in later with SetFileID. ClearScreenshot drops the screenshot
 * bytes.
 */
using Steamworks;

namespace Wizards.Steam
{
    public class WorkshopUploadData
    {
        public readonly string title;
        public readonly string description;
        public readonly string folder;
        public byte[] screenshotData;

        /// <summary>
        /// Null until SetFileID is called.
        /// </summary>
        public PublishedFileId_t? fileID { get; private set; }


        public WorkshopUploadData (string _title, string _description, string _folder, byte[] _screenshotData)
        {
            title            = _title;
            description      = _description;
            folder           = _folder;
            fileID           = null;
            screenshotData   = _screenshotData;
        }


        public void SetFileID (PublishedFileId_t _fileID)
        {
            fileID = _fileID;
        }

        public void ClearScreenshot ()
        {
            screenshotData = null;
        }
    }
}
