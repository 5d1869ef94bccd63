/*
 * Defines the kinds of progress item the save system can lock and unlock: characters, costumes,
 * features and missions, all sharing a base that compares and hashes by saveName. Each kind builds
 * its saveName from its own data, and that string is both the dictionary key in ProgressManager
 * and the value written to save files, so changing a saveName format makes older saves stop
 * matching. Characters, costumes and features are built in code through their Create methods,
 * while missions are assets made from the editor menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.SaveSystem
{
    public abstract class Unlockable : ScriptableObject
    {
        public abstract string saveName { get; }
        public abstract string displayName { get; }
        /// <summary>
        /// Not serialized into the asset; the lock state exists only at runtime and in save data.
        /// </summary>
        [System.NonSerialized] public bool unlocked;

        protected Unlockable() { unlocked = false; }

        /// <summary>
        /// Two unlockables are equal whenever their saveNames match, even if they are different
        /// objects or kinds; GetHashCode uses the same string, so hash sets and dictionaries agree
        /// with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Unlockable o)
                return saveName == o.saveName;
            return false;
        }

        public override int GetHashCode()
        {
            return 1946123715 + EqualityComparer<string>.Default.GetHashCode(saveName);
        }
    }

    public class UnlockableCharacter : Unlockable
    {
        public static UnlockableCharacter Create(CharacterNames _name)
        {
            UnlockableCharacter character = CreateInstance<UnlockableCharacter>();
            character.characterName = _name;
            return character;
        }

        public CharacterNames characterName { get; protected set; }
        public override string saveName => characterName.ToString();
        public override string displayName => $"Char: {characterName}";
    }

    public class UnlockableCostume : Unlockable
    {
        public static UnlockableCostume Create(CharacterNames _character, string _costumeName)
        {
            UnlockableCostume costume = CreateInstance<UnlockableCostume>();
            costume.characterName = _character;
            costume.costumeName = _costumeName;
            return costume;
        }

        public CharacterNames characterName { get; protected set; }
        public string costumeName { get; protected set; }
        /// <summary>
        /// For the costume created in ProgressManager, this gives "RiotPriest:2C".
        /// </summary>
        public override string saveName => $"{characterName}:{costumeName}";
        public override string displayName => $"Costume: {characterName}-{costumeName}";
    }
    public class UnlockableFeature : Unlockable
    {
        public static UnlockableFeature Create(string _name)
        {
            UnlockableFeature feature = CreateInstance<UnlockableFeature>();
            feature.featureName = _name;
            return feature;
        }

        public string featureName { get; protected set; }
        public override string saveName => Dev.NormalizeStringNoWhitespace(featureName, true);
        public override string displayName => featureName;
    }

    [CreateAssetMenu(menuName = "Unlocks/Unlockable Mission")]
    public class UnlockableMission : Unlockable
    {
        public List<string> missionFolders = new List<string>();



        /// <summary>
        /// The "Mission" prefix keeps this key apart from a chat asset with the same name, which
        /// gets "Chat" instead.
        /// </summary>
        public override string saveName => "Mission" + Dev.NormalizeStringNoWhitespace(name, false);
        override public string displayName => "Mission: " + name;
        /// <summary>
        /// Checks in order and stops at the first failure: an empty list, a blank folder, a folder
        /// missing from the official levels, then duplicates, so a duplicate is reported only once
        /// every folder exists. For example, ["A", "B", "A"] with both folders present fails with
        /// the duplicate "A".
        /// </summary>
        public bool Validate(out string _message)
        {
            _message = "All Missions Valid";

            if (missionFolders == null || missionFolders.Count == 0)
            {
                _message = "Mission List is empty";
                return false;
            }

            //all folders must exist
            foreach (string folder in missionFolders)
            {
                if (string.IsNullOrWhiteSpace(folder))
                {
                    _message = "All mission folders must be assigned";
                    return false;
                }

                if (!LevelFile.FolderExists(folder, LevelFile.LevelType.Official))
                {
                    _message = $"Mission folder does not exist: \"{folder}\"\nat: {LevelFile.Directory(folder, LevelFile.LevelType.Official).FullFolderName}";
                    return false;
                }
            }

            //no duplicates
            var foundDuplicate = missionFolders.GroupBy(_folder => _folder).Where(_group => _group.Count() > 1).Select(_group => _group.Key).FirstOrDefault();
            if (foundDuplicate != null)
            {
                _message = $"Duplicate mission: \"{foundDuplicate}\"";
                return false;
            }

            return true;

        }
    }
}
