// Stand-in for the Trello API client (DG.TrelloAPI: Trello, TrelloList, TrelloLabel, TrelloCard, TrelloException):
// the Trello web service can't be reached, so each board is kept in Application.persistentDataPath/TrelloStandIn/<board>/:
// board.json holds its lists, labels and cards, attachments/<cardId>/ the attached files. The *Routine calls are
// coroutines as in the client; each does its work and then yields once (UploadCardRoutine yields the new card's id).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DG.TrelloAPI
{
    public class TrelloException : Exception
    {
        public TrelloException(string _message) : base(_message) { }
    }

    public class TrelloList
    {
        public string id { get; set; }
        public string name { get; set; }
        public string idBoard { get; set; }
    }

    public class TrelloLabel
    {
        public enum Color { none, green, yellow, orange, red, purple, blue, sky, lime, pink, black }
        public string id { get; set; }
        public string name { get; set; }
        public Color color { get; set; }
        public string idBoard { get; set; }
    }

    public class TrelloCard
    {
        public string id { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string idList { get; set; }
        public List<string> idLabels { get; set; } = new List<string>();
        public List<string> attachments { get; set; } = new List<string>();
        public string cover { get; set; }
    }

    public class Trello
    {
        class Board
        {
            public List<TrelloList> lists { get; set; } = new List<TrelloList>();
            public List<TrelloLabel> labels { get; set; } = new List<TrelloLabel>();
            public List<TrelloCard> cards { get; set; } = new List<TrelloCard>();
        }

        /// <summary>
        /// key and token are kept but never used here, while the Trello API requires both on every
        /// request.
        /// </summary>
        readonly string key, token;
        List<string> boards;
        string currentBoard;
        List<TrelloList> cachedLists = new List<TrelloList>();
        List<TrelloLabel> cachedLabels = new List<TrelloLabel>();

        public Trello(string _key, string _token) { key = _key; token = _token; }

        static string Root => Path.Combine(UnityEngine.Application.persistentDataPath, "TrelloStandIn");
        string BoardFolder => Path.Combine(Root, currentBoard ?? throw new TrelloException("No current board set"));
        string BoardFile => Path.Combine(BoardFolder, "board.json");
        Board Load() => File.Exists(BoardFile) ? JsonSerializer.Deserialize<Board>(File.ReadAllText(BoardFile)) : new Board();
        void Save(Board _board)
        {
            Directory.CreateDirectory(BoardFolder);
            File.WriteAllText(BoardFile, JsonSerializer.Serialize(_board, new JsonSerializerOptions { WriteIndented = true }));
        }
        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 24);

        /// <summary>Nothing is ever in flight: every request finishes within its routine.</summary>
        public void AbortCurrentRequest() { }

        public IEnumerator PopulateBoardsRoutine()
        {
            boards = Directory.Exists(Root) ? Directory.GetDirectories(Root).Select(Path.GetFileName).ToList() : new List<string>();
            yield return null;
        }
        /// <summary>Makes the named board current; the local store creates a board that isn't there yet.</summary>
        public void SetCurrentBoard(string _name)
        {
            if (boards == null) throw new TrelloException("Boards not populated, call PopulateBoardsRoutine first");
            if (string.IsNullOrEmpty(_name) || _name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new TrelloException("Invalid board name: " + _name);
            currentBoard = _name;
            if (!boards.Contains(_name)) { Save(new Board()); boards.Add(_name); }
        }

        public IEnumerator PopulateListsRoutine() { cachedLists = Load().lists; yield return null; }
        public bool IsListCached(string _name) => cachedLists.Any(l => l.name == _name);
        public TrelloList NewList(string _name) => new TrelloList { name = _name, idBoard = currentBoard };
        public IEnumerator UploadListRoutine(TrelloList _list)
        {
            var board = Load();
            _list.id = NewId();
            board.lists.Add(_list);
            Save(board);
            yield return null;
        }

        public IEnumerator PopulateLabelsRoutine() { cachedLabels = Load().labels; yield return null; }
        public bool IsLabelCached(string _name) => cachedLabels.Any(l => l.name == _name);
        public TrelloLabel NewLabel(string _name, TrelloLabel.Color _color) => new TrelloLabel { name = _name, color = _color, idBoard = currentBoard };
        public IEnumerator UploadLabelRoutine(TrelloLabel _label)
        {
            var board = Load();
            _label.id = NewId();
            board.labels.Add(_label);
            Save(board);
            yield return null;
        }

        /// <summary>A card for a cached list, carrying cached labels by name.</summary>
        public TrelloCard NewCard(string _name, string _desc, string _listName, string[] _labelNames)
        {
            var list = cachedLists.FirstOrDefault(l => l.name == _listName) ?? throw new TrelloException("List not cached: " + _listName);
            var labels = _labelNames.Select(n => cachedLabels.FirstOrDefault(l => l.name == n) ?? throw new TrelloException("Label not cached: " + n));
            return new TrelloCard { name = _name, desc = _desc, idList = list.id, idLabels = labels.Select(l => l.id).ToList() };
        }
        public IEnumerator UploadCardRoutine(TrelloCard _card)
        {
            var board = Load();
            _card.id = NewId();
            board.cards.Add(_card);
            Save(board);
            yield return _card.id;
        }

        TrelloCard Card(Board _board, string _cardId) => _board.cards.FirstOrDefault(c => c.id == _cardId) ?? throw new TrelloException("No card with id " + _cardId);
        void Attach(string _cardId, string _name, Action<string> _write)
        {
            var board = Load();
            var card = Card(board, _cardId);
            var folder = Path.Combine(BoardFolder, "attachments", _cardId);
            Directory.CreateDirectory(folder);
            _write(Path.Combine(folder, Path.GetFileName(_name)));
            card.attachments.Add(_name);
            // As on Trello, an image attachment becomes the card's cover.
            var ext = Path.GetExtension(_name).ToLowerInvariant();
            if (ext == ".jpg" || ext == ".jpeg" || ext == ".png") card.cover = _name;
            Save(board);
        }
        public IEnumerator SetUpAttachmentInCardRoutine(string _cardId, string _name, UnityEngine.Texture2D _image)
        {
            Attach(_cardId, _name, path => File.WriteAllBytes(path, _image.EncodeToJPG()));
            yield return null;
        }
        public IEnumerator SetUpAttachmentInCardFromFileRoutine(string _cardId, string _name, string _file)
        {
            if (!File.Exists(_file)) throw new TrelloException("Attachment file not found: " + _file);
            Attach(_cardId, _name, path => File.Copy(_file, path, true));
            yield return null;
        }
        public IEnumerator RemoveCoverRoutine(string _cardId)
        {
            var board = Load();
            Card(board, _cardId).cover = null;
            Save(board);
            yield return null;
        }
    }
}
