/*
 * Reads an Ink story exported as JSON and collects, for each top-level knot named "hub" plus a
 * number, every tag string found anywhere inside it. The text comes from a file on disk or from a
 * dialog asset held by the conversation manager. The text is parsed with MiniJSON, walked down to
 * the named-content dictionary, and each matching knot is searched recursively for tag objects.
 * The result is a KnotTags map from knot number to its set of tags.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Wizards.Dialog
{
    /// <summary>
    /// Knot number to the set of distinct tags found inside that knot.
    /// </summary>
    public class KnotTags : Dictionary<int, HashSet<string>> { }
    
    public static class FinaleInkData
    {
        /// <summary>
        /// Shared by Path and by the knot-name filter, so knot names and indexes stay in step:
        /// Path(3) gives "hub3", and ParseKnot turns "hub3" back into 3.
        /// </summary>
        private static readonly string prefix = "hub";

        public static string Path(int _hubIndex)
        {
            return prefix + _hubIndex;
        }
        
        public static KnotTags FromFileName(string _filename)
        {
            return ParseInkJSON(File.ReadAllText(_filename));
        }
        
        /// <summary>
        /// Returns null rather than an empty map when no dialog file has that name.
        /// </summary>
        public static KnotTags FromDialogFile(string _dialogName)
        {
            if (Managers.Conversation.dialogFiles.ContainsName(_dialogName))
            {
                return ParseInkJSON(Managers.Conversation.dialogFiles[_dialogName].text);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Always returns a map, which is empty when the JSON does not have the expected shape, and
        /// logs each knot found.
        /// </summary>
        private static KnotTags ParseInkJSON(string _json)
        {
            var _hubSpeakers = new KnotTags();
            
            ParseJSON(_json, _hubSpeakers);
            
            Dev.Log("FinaleInkData", "Contents Found:");
            foreach (int _key in _hubSpeakers.Keys)
            {
                Dev.Log("FinaleInkData", _key, _hubSpeakers[_key]);
            }

            return _hubSpeakers;
        }
        
        /// <summary>
        /// The named knots are expected in a dictionary at index 2 of the "root" list. Any missing
        /// or mistyped level ends the parse quietly and leaves the map empty.
        /// </summary>
        private static void ParseJSON(string _json, KnotTags _hubSpeakers)
        {
            var _depickled = Json.Deserialize(_json) as Dictionary<string, object>;
            
            if (_depickled == null) 
                return;
            if (!_depickled.ContainsKey("root")) 
                return;
            
            var _roots = _depickled["root"] as List<object>;
            
            if (_roots == null || _roots.Count < 3) 
                return;
            
            var _mainBody = _roots[2] as Dictionary<string, object>;

            if (_mainBody == null)
                return;
            
            foreach (string _key in _mainBody.Keys)
            {
                if (_key.StartsWith(prefix))
                {
                    ParseKnot(_key, _mainBody[_key], _hubSpeakers);
                }
            }
            
        }
        
        /// <summary>
        /// A name such as "hubX" whose suffix is not an integer is skipped. Two names that parse to
        /// the same number, such as "hub1" and "hub01", make Dictionary.Add throw.
        /// </summary>
        private static void ParseKnot(string _name, object _contents, KnotTags _hubSpeakers)
        {
            if (int.TryParse(_name.Substring(prefix.Length), out var _knotNumber))
            {
                var _tags = new HashSet<string>();
                ParseTagsRecursive(_contents, _tags);
                    
                _hubSpeakers.Add(_knotNumber, _tags);
            }
        }

        /// <summary>
        /// A dictionary with a "#" key counts as a tag: its string value is kept and its other
        /// entries are not searched. Any other dictionary or list is searched in full, and scalars
        /// are ignored. Duplicate tags collapse in the HashSet.
        /// </summary>
        private static void ParseTagsRecursive(object _content, HashSet<string> _tags)
        {
            if (_content is Dictionary<string, object> _dictionary)
            {
                if (_dictionary.ContainsKey("#"))
                {
                    if (_dictionary["#"] is string _tag)
                    {
                        _tags.Add(_tag);
                    }
                }
                else
                {
                    foreach (var _value in _dictionary.Values)
                    {
                        ParseTagsRecursive(_value, _tags);
                    }
                }
            }
            else if (_content is List<object> _list)
            {
                foreach (var _item in _list)
                {
                    ParseTagsRecursive(_item, _tags);
                }
            }
        }
    }
}
