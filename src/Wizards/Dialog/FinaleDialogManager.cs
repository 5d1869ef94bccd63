/*
 * Tracks which numbered hub knots of a finale Ink script have already been shown, and picks the
 * next knot whose tagged speakers are all present. A manager is built from either a file path or a
 * named dialog asset, and that source is kept so that SaveData can write it back and
 * LoadFinaleDialogManager can rebuild the same manager. ChooseKnot compares the speaker tags of
 * each knot with the characters now in Lists.People. It records the chosen knot in the visited
 * set, which is also saved and restored.
 */
using System.Collections.Generic;
using System.Linq;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Dialog
{
    public class FinaleDialogManager
    {
        /// <summary>
        /// Maps each knot number to the raw tags found in it; this is null when the named dialog
        /// asset was not found.
        /// </summary>
        private readonly KnotTags knotTags;
        /// <summary>
        /// Knot numbers already returned by ChooseKnot, or restored from a save; a knot in this set
        /// is never chosen again.
        /// </summary>
        private readonly HashSet<int> visitedKnots;

        /// <summary>
        /// At most one of fileName and dialogName is set by the factory methods; SaveData uses it
        /// to record where the knots came from.
        /// </summary>
        private string fileName;
        private string dialogName;

        public static FinaleDialogManager FromFileName(string _filename)
        {
            var _self = new FinaleDialogManager(FinaleInkData.FromFileName(_filename));
            _self.fileName = _filename;
            return _self;
        }
        
        public static FinaleDialogManager FromDialogFile(string _dialogName)
        {
            var _self = new FinaleDialogManager(FinaleInkData.FromDialogFile(_dialogName));
            _self.dialogName = _dialogName;
            return _self;
        }

        private FinaleDialogManager(KnotTags _knotTags)
        {
            knotTags = _knotTags;
            visitedKnots = new HashSet<int>();
            fileName = null;
            dialogName = null;
        }

        /// <summary>
        /// Returns -1 when no knot data was loaded or when no unvisited knot has all its speakers
        /// present. For example, with present characters {A, B}, a knot tagged for {A, C} is
        /// skipped and a knot tagged for {A} is taken. Tags that map to no character are dropped,
        /// so a knot with no speaker tags has an empty required set and is always eligible.
        /// </summary>
        public int ChooseKnot()
        {
            var _presentCharactersInHub = new HashSet<CharacterNames>(
                Lists.People
                    .Select(p => p.classSO.character)
                    .Where(c => c != CharacterNames.None));

            if (knotTags == null)
                return -1;

            // Keys are tried in the order SortDescending yields them, and the first eligible knot
            // wins.
            foreach (var _knot in knotTags.Keys.SortDescending())
            {
                // Don't try to show the same hub twice.
                if (visitedKnots.Contains(_knot))
                    continue;

                // A knot is eligible if every character required for that knot is currently in the hub.
                var _requiredSpeakers = new HashSet<CharacterNames>(knotTags[_knot].Select(t => Managers.Conversation.GetCharacterForTag(t))
                    .Where(c => c != CharacterNames.None));
                if (_presentCharactersInHub.IsSupersetOf(_requiredSpeakers))
                {
                    // Marking the knot before returning it keeps a later call from picking the
                    // same knot again.
                    visitedKnots.Add(_knot);
                    return _knot;
                }
            }

            return -1;
        }

        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteComment("MidGameConversation");
            // fileName takes precedence, so at most one source key is written, and
            // LoadFinaleDialogManager checks the keys in the same order.
            if (!string.IsNullOrEmpty(fileName))
            {
                _writer.WriteData("MidGameConvoFileName", fileName);
            }
            else if (!string.IsNullOrEmpty(dialogName))
            {
                _writer.WriteData("MidGameConvoDialogName", dialogName);   
            }

            // Each visited knot is written as a separate entry under one list key.
            foreach (int _visitedKnot in visitedKnots)
            {
                _writer.WriteListData("MidGameConvoVisited", _visitedKnot);
            }
        }

        /// <summary>
        /// Checks data block to find various save keys. This may return null when no mid-game conversation is present.
        /// </summary>
        public static FinaleDialogManager LoadFinaleDialogManager(DataBlock _data)
        {
            FinaleDialogManager _self = null;
            if (_data.ContainsKey("MidGameConvoFileName"))
            {
                var _path = _data.GetValueOrDefault("MidGameConvoFileName");
                _self = FromFileName(_path);
            }
            else if (_data.ContainsKey("MidGameConvoDialogName"))
            {
                var _path = _data.GetValueOrDefault("MidGameConvoDialogName");
                _self = FromDialogFile(_path); 
            }

            // Visited knots are restored only when a source key produced a manager. The union adds
            // them to the set, which starts empty in the new manager.
            if (_self != null && _data.ContainsKey("MidGameConvoVisited"))
            {
                _self.visitedKnots.UnionWith(_data.FindList("MidGameConvoVisited").valuesAsInt);
            }

            return _self;
        }
    }
}
