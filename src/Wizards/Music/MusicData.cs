/*
 * Asset holding the music library: global sting and intro clips, per-act default tracks, the named
 * track list, and commentary clips with their images. Lookups by MusicTrackName are exact.
 * Commentary clips and nearest-name searches pick the smallest score from Dev.LevenshteinDistance
 * and return on the first score of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Wizards.Music
{
    [CreateAssetMenu]
    public class MusicData : ScriptableObject
    {
        [Serializable]
        public struct DefaultTracks
        {
            public MusicTrackName musicTrack;
            public MusicTrackName breachIntroTrack;
        }

        [Serializable]
        public struct CommentaryImageMapping
        {
            public Sprite image;
            public string commentaryName;

            public CommentaryImageMapping( Sprite _image, string _commentaryName)
            {
                image = _image;
                commentaryName = _commentaryName;
            }
        }

        [Header("Global Defaults")]
        public AudioClip breachSting;
        public AudioClip levelComplete;
        public AudioClip levelIntro;

        /// <summary>
        /// Starts with four act entries whose track names are the struct defaults. The index is the
        /// act index returned by the stage list.
        /// </summary>
        [HideInInspector]
        public List<DefaultTracks> defaultActTracks = new List<DefaultTracks>
        {
            new DefaultTracks(),
            new DefaultTracks(),
            new DefaultTracks(),
            new DefaultTracks()
        };
        [HideInInspector]
        public List<MusicDataTrack> tracks;
        [HideInInspector]
        public List<AudioClip> commentaryTracks;
        [HideInInspector]
        public List<CommentaryImageMapping> commentaryImages;
        public static string TrimCommentaryImageName( string _name)
        {
            // Removes trailing whitespace followed by digits, so "Intro 2" becomes "Intro".
            // "Intro2" has no whitespace and is unchanged.
            return Regex.Replace(_name, @"\s+\d+$", "");
        }
        public IEnumerable<string> Categories
        {
            get
            {
                // Sorted and de-duplicated; GetAllCategories gives the same set in
                // first-appearance order.
                return tracks.Select(t => t.name.category).Distinct().OrderBy(c => c);
            }
        }

        public IEnumerable<string> GetAllCategories()
        {
            return tracks.Select(_track => _track.name.category).Distinct();
        }
        public AudioClip GetTrackByName(MusicTrackName _trackName)
        {
            foreach (MusicDataTrack _track in tracks)
            {
                // The first track matching both category and name wins; returns null when none
                // matches.
                if (_track.name.category == _trackName.category && _track.name.name == _trackName.name)
                    return _track.audioClip;
            }
            return null;
        }

        public MusicTrackName NearestTrackName(MusicTrackName _find)
        {
            int _lowestDistance = int.MaxValue;
            MusicTrackName _lowestDistanceName = MusicTrackName.None;
            foreach (MusicTrackName _iter in tracks.Select(t => t.name))
            {
                // The score is the category distance plus the name distance. A zero returns at
                // once, ties keep the earlier track, and an empty list gives MusicTrackName.None.
                int _iterDistance = Dev.LevenshteinDistance(_find.category, _iter.category) + Dev.LevenshteinDistance(_find.name, _iter.name);
                if (_iterDistance == 0)
                {
                    return _iter;
                }
                else if (_iterDistance < _lowestDistance)
                {
                    _lowestDistance = _iterDistance;
                    _lowestDistanceName = _iter;
                }
            }
            return _lowestDistanceName;
        }

        public IEnumerable<string> FindCommentaryNameNearest(string _search)
        {
            // Returns all names, closest first. The array is built immediately, and equal
            // distances keep list order.
            return commentaryTracks.Select(t => t.name).OrderBy(n => Dev.LevenshteinDistance(n, _search)).ToArray();
        }
        /// <summary>
        /// Returns the closest clip instead of failing on a misspelling, so the result is null only
        /// when commentaryTracks is empty.
        /// </summary>
        public AudioClip GetCommentaryTrackForName(string _name)
        {
            int _lowestDistance = int.MaxValue;
            AudioClip _result = null;
            foreach (AudioClip _iter in commentaryTracks)
            {
                int _iterDistance = Dev.LevenshteinDistance(_name, _iter.name);
                if (_iterDistance == 0)
                {
                    return _iter;
                }
                else if (_iterDistance < _lowestDistance)
                {
                    _lowestDistance = _iterDistance;
                    _result = _iter;
                }
            }
            return _result;
        }

        public IEnumerable<Sprite> GetCommentaryImagesForTrackName( string _trackName)
        {
            // Exact name match, evaluated lazily on each enumeration.
            return commentaryImages.Where(m => m.commentaryName == _trackName).Select(m => m.image);
        }
    }
}
