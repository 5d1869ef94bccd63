// Stand-in for Steamworks.NET's SteamUGC (Steam Workshop): each item is a folder
// Application.persistentDataPath/SteamStandIn/Workshop/<id>/ holding item.json (title, description, tags,
// visibility, times, subscribed/installed), content/ (a copy of the item's content folder) and the preview file.
// Results of CreateItem, SubmitItemUpdate and SendQueryUGCRequest come through SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
    public static class SteamUGC
    {
        class Item
        {
            public ulong id { get; set; }
            public uint appId { get; set; }
            public string title { get; set; } = "";
            public string description { get; set; } = "";
            public List<string> tags { get; set; } = new List<string>();
            public ERemoteStoragePublishedFileVisibility visibility { get; set; } = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
            public string preview { get; set; }
            public string changeNote { get; set; }
            public uint timeCreated { get; set; }
            public uint timeUpdated { get; set; }
            public bool subscribed { get; set; }
            public bool installed { get; set; }
        }

        class Update { public ulong id; public string title, description, content, preview; public List<string> tags; public ERemoteStoragePublishedFileVisibility? visibility; }

        static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        static readonly Dictionary<ulong, List<PublishedFileId_t>> queries = new Dictionary<ulong, List<PublishedFileId_t>>();
        static ulong lastHandle;

        static string Root => Dispatch.Folder("Workshop");
        static string ItemFolder(ulong _id) => Path.Combine(Root, _id.ToString());
        static string ContentFolder(ulong _id) => Path.Combine(ItemFolder(_id), "content");
        static uint Now => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static Item Load(PublishedFileId_t _id)
        {
            var file = Path.Combine(ItemFolder(_id.m_PublishedFileId), "item.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<Item>(File.ReadAllText(file)) : null;
        }
        static void Save(Item _item) => File.WriteAllText(Path.Combine(ItemFolder(_item.id), "item.json"), JsonSerializer.Serialize(_item));
        static IEnumerable<Item> All() => Directory.GetDirectories(Root).Select(d => ulong.TryParse(Path.GetFileName(d), out var id) ? Load(new PublishedFileId_t(id)) : null).Where(i => i != null);

        /// <summary>Makes a new item (its creator is subscribed to it); CreateItemResult_t carries the new id.</summary>
        public static SteamAPICall_t CreateItem(AppId_t _consumerAppId, EWorkshopFileType _fileType)
        {
            // Ids here are the highest id in the local store plus one, starting at 1001 for an
            // empty store, and _fileType is ignored; Steam assigns published file ids itself and
            // uses the file type.
            var id = All().Select(i => i.id).DefaultIfEmpty(1000ul).Max() + 1;
            Directory.CreateDirectory(ItemFolder(id));
            Save(new Item { id = id, appId = _consumerAppId.m_AppId, timeCreated = Now, timeUpdated = Now, subscribed = true });
            return Dispatch.Post(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(id) }, true);
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t _consumerAppId, PublishedFileId_t _publishedFileID)
        {
            updates[++lastHandle] = new Update { id = _publishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(lastHandle);
        }
        static bool Edit(UGCUpdateHandle_t _handle, Action<Update> _change)
        {
            if (!updates.TryGetValue(_handle.m_UGCUpdateHandle, out var u)) return false;
            _change(u);
            return true;
        }
        public static bool SetItemTitle(UGCUpdateHandle_t _handle, string _title) => Edit(_handle, u => u.title = _title);
        public static bool SetItemDescription(UGCUpdateHandle_t _handle, string _description) => Edit(_handle, u => u.description = _description);
        public static bool SetItemTags(UGCUpdateHandle_t _handle, IList<string> _tags) => Edit(_handle, u => u.tags = _tags.ToList());
        public static bool SetItemContent(UGCUpdateHandle_t _handle, string _contentFolder) => Edit(_handle, u => u.content = _contentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t _handle, string _previewFile) => Edit(_handle, u => u.preview = _previewFile);
        public static bool SetItemVisibility(UGCUpdateHandle_t _handle, ERemoteStoragePublishedFileVisibility _visibility) => Edit(_handle, u => u.visibility = _visibility);

        /// <summary>Writes the update into the item's folder (content and preview are copied); SubmitItemUpdateResult_t follows.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t _handle, string _changeNote)
        {
            var result = new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultInvalidParam };
            if (updates.TryGetValue(_handle.m_UGCUpdateHandle, out var u))
            {
                updates.Remove(_handle.m_UGCUpdateHandle);
                result.m_nPublishedFileId = new PublishedFileId_t(u.id);
                var item = Load(result.m_nPublishedFileId);
                if (item == null || (u.content != null && !Directory.Exists(u.content)) || (u.preview != null && !File.Exists(u.preview)))
                    result.m_eResult = EResult.k_EResultFileNotFound;
                else
                {
                    if (u.title != null) item.title = u.title;
                    if (u.description != null) item.description = u.description;
                    if (u.tags != null) item.tags = u.tags;
                    if (u.visibility != null) item.visibility = u.visibility.Value;
                    if (u.content != null)
                    {
                        if (Directory.Exists(ContentFolder(u.id))) Directory.Delete(ContentFolder(u.id), true);
                        CopyFolder(u.content, ContentFolder(u.id));
                    }
                    if (u.preview != null)
                    {
                        item.preview = "preview" + Path.GetExtension(u.preview);
                        File.Copy(u.preview, Path.Combine(ItemFolder(u.id), item.preview), true);
                    }
                    item.changeNote = _changeNote;
                    item.timeUpdated = Now;
                    Save(item);
                    result.m_eResult = EResult.k_EResultOK;
                }
            }
            return Dispatch.Post(result, true);
        }
        static void CopyFolder(string _from, string _to)
        {
            Directory.CreateDirectory(_to);
            foreach (var f in Directory.GetFiles(_from)) File.Copy(f, Path.Combine(_to, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(_from)) CopyFolder(d, Path.Combine(_to, Path.GetFileName(d)));
        }

        static List<Item> Subscribed() => All().Where(i => i.subscribed).OrderBy(i => i.id).ToList();
        public static uint GetNumSubscribedItems() => (uint)Subscribed().Count;
        public static uint GetSubscribedItems(PublishedFileId_t[] _ids, uint _maxEntries)
        {
            var items = Subscribed().Take((int)Math.Min(_maxEntries, (uint)_ids.Length)).ToList();
            for (int i = 0; i < items.Count; i++) _ids[i] = new PublishedFileId_t(items[i].id);
            return (uint)items.Count;
        }

        public static uint GetItemState(PublishedFileId_t _id)
        {
            var item = Load(_id);
            if (item == null) return 0;
            // Only the subscribed and installed flags ever appear here; Steam can also report
            // states such as downloading or needing an update.
            var state = item.subscribed ? EItemState.k_EItemStateSubscribed : 0;
            if (item.installed) state |= EItemState.k_EItemStateInstalled;
            return (uint)state;
        }

        /// <summary>Installs a subscribed item's content (its folder becomes the install folder); DownloadItemResult_t is broadcast.</summary>
        public static bool DownloadItem(PublishedFileId_t _id, bool _highPriority)
        {
            var item = Load(_id);
            // An item the user is not subscribed to gives false here, while Steam's DownloadItem
            // also fetches unsubscribed items into a cache.
            if (item == null || !item.subscribed) return false;
            // Installing is immediate and _highPriority is ignored; in Steam the download takes
            // time and DownloadItemResult_t arrives only when it ends.
            item.installed = Directory.Exists(ContentFolder(item.id));
            Save(item);
            Dispatch.Post(new DownloadItemResult_t { m_unAppID = new AppId_t(item.appId), m_nPublishedFileId = _id,
                m_eResult = item.installed ? EResult.k_EResultOK : EResult.k_EResultFileNotFound }, false);
            return true;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t _id, out ulong _sizeOnDisk, out string _folder, uint _folderSize, out uint _timeStamp)
        {
            var item = Load(_id);
            _sizeOnDisk = 0; _folder = ""; _timeStamp = 0;
            if (item == null || !item.installed) return false;
            _folder = ContentFolder(item.id);
            if (_folder.Length > _folderSize) _folder = _folder.Substring(0, (int)_folderSize);
            _sizeOnDisk = (ulong)new DirectoryInfo(ContentFolder(item.id)).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            _timeStamp = item.timeUpdated;
            return true;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] _ids, uint _count)
        {
            queries[++lastHandle] = _ids.Take((int)_count).ToList();
            return new UGCQueryHandle_t(lastHandle);
        }
        /// <summary>
        /// Both setters only check the handle and ignore their argument, so they change nothing
        /// here, whereas in Steam they set the cache age allowed and whether metadata comes back.
        /// </summary>
        public static bool SetAllowCachedResponse(UGCQueryHandle_t _handle, uint _maxAgeSeconds) => queries.ContainsKey(_handle.m_UGCQueryHandle);
        public static bool SetReturnMetadata(UGCQueryHandle_t _handle, bool _returnMetadata) => queries.ContainsKey(_handle.m_UGCQueryHandle);
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t _handle)
        {
            bool known = queries.TryGetValue(_handle.m_UGCQueryHandle, out var ids);
            return Dispatch.Post(new SteamUGCQueryCompleted_t { m_handle = _handle, m_eResult = known ? EResult.k_EResultOK : EResult.k_EResultInvalidParam,
                m_unNumResultsReturned = known ? (uint)ids.Count : 0, m_unTotalMatchingResults = known ? (uint)ids.Count : 0 }, true);
        }
        /// <summary>Details of the index-th requested item, read from its folder; a missing item gives k_EResultFileNotFound.</summary>
        public static bool GetQueryUGCResult(UGCQueryHandle_t _handle, uint _index, out SteamUGCDetails_t _details)
        {
            _details = default;
            if (!queries.TryGetValue(_handle.m_UGCQueryHandle, out var ids) || _index >= ids.Count) return false;
            var item = Load(ids[(int)_index]);
            _details.m_nPublishedFileId = ids[(int)_index];
            _details.m_eResult = item == null ? EResult.k_EResultFileNotFound : EResult.k_EResultOK;
            if (item == null) return true;
            _details.m_nConsumerAppID = new AppId_t(item.appId);
            _details.m_rgchTitle = item.title;
            _details.m_rgchDescription = item.description;
            _details.m_rtimeCreated = item.timeCreated;
            _details.m_rtimeUpdated = item.timeUpdated;
            _details.m_eVisibility = item.visibility;
            _details.m_rgchTags = string.Join(",", item.tags);
            return true;
        }
        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t _handle) => queries.Remove(_handle.m_UGCQueryHandle);
    }
}
