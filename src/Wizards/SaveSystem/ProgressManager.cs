/*
 * Holds the player's campaign progress: a dictionary of every unlockable keyed by its save name,
 * plus sets of completed side-mission levels, new side missions, launched and new chats, and
 * completed speeches, a blink-out order, the current level with its new ability names, and
 * recorded wizard positions. Awake builds the dictionary from fixed character, costume and feature
 * entries and from the mission and chat list assets, and the other methods assume it is already
 * filled. SaveData writes this state as named values and lists, and LoadData resets everything and
 * then rebuilds it from the same keys, so a key renamed in one must be renamed in the other. The
 * stored version string is compared against two thresholds to tell callers whether a save is
 * outdated or needs a format update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.SaveSystem
{
    public class ProgressManager : SaveProgressBehaviour, ISaveableComponent
    {
        /// <summary>
        /// Versions are compared as plain strings with string.Compare, so their text order must
        /// match release order; a loaded version that sorts before this one counts as outdated.
        /// </summary>
        public static readonly string minVersion = "2024-02-29-1-Clove";
        /// <summary>
        /// A loaded version that sorts before this one is reported by
        /// LoadedVersionNeedsFormatUpdate; a null version never is.
        /// </summary>
        public static readonly string newFormatVersion = "2024-04-08-1-Lemma";


        #region Fields

        /// <summary>
        /// Keyed by each unlockable's saveName, which is what SaveData writes under "unlocked" and
        /// what LoadData looks up; two unlockables with the same saveName make Add throw in Awake.
        /// </summary>
        Dictionary<string, Unlockable> progressUnlocks;
        /// <summary>
        /// Belongs to currentLevel only: changing CurrentLevel clears it, and the getter and setter
        /// methods ignore requests for any other level.
        /// </summary>
        List<string> newAbilityNames = new List<string>();
        LevelFile currentLevel;

        /// <summary>
        /// Must be assigned before Awake runs, because Awake reads its assets to register every
        /// mission.
        /// </summary>
        public UnlockableMissionList missionAssets;
        public UnlockableChatList chatAssets;

        /// <summary>
        /// Public; apart from LoadData, this class never adds to it, so callers record completed
        /// levels themselves.
        /// </summary>
        public HashSet<string> completedSideMissionLevels;
        HashSet<string> newSideMissions;
        HashSet<string> launchedChats;
        HashSet<string> newChats;
        HashSet<string> completedSpeeches;
        /// <summary>
        /// Null means no order is recorded; LoadData turns an empty loaded list into null so both
        /// cases look the same.
        /// </summary>
        List<CharacterNames> blinkOutOrder;

        /// <summary>
        /// Created in Awake rather than serialized; these point at the same objects stored in
        /// progressUnlocks, so unlocking through them is saved.
        /// </summary>
        [System.NonSerialized] public UnlockableFeature mapPanel;
        [System.NonSerialized] public UnlockableFeature dreamsPanel;
        [System.NonSerialized] public UnlockableFeature chatPanel;

        /// <summary>
        /// Parallel to wizardPositionNames: index i in each list belongs to the same wizard,
        /// because RecordWizardPositionsForLevel adds one entry to each list per wizard.
        /// </summary>
        List<GridPosition> wizardPositions = new List<GridPosition>();
        List<CharacterNames> wizardPositionNames = new List<CharacterNames>();

        public bool campaignComplete;
        #endregion

        #region Properties

        public override string SaveName { get { return "ProgressManager"; } }
        /// <summary>
        /// Live view over the dictionary values; the typed properties below filter it by runtime
        /// type, so each enumeration rescans every unlockable.
        /// </summary>
        public IEnumerable<Unlockable> AllUnlockables => progressUnlocks.Values;
        public IEnumerable<UnlockableCharacter> AllUnlockableCharacters => AllUnlockables.Where((_unlock) => _unlock is UnlockableCharacter).Cast < UnlockableCharacter>();
        public IEnumerable<UnlockableCostume> AllUnlockableCostumes => AllUnlockables.Where((_unlock) => _unlock is UnlockableCostume).Cast<UnlockableCostume>();
        public IEnumerable<UnlockableMission> AllUnlockableMissions => AllUnlockables.Where((_unlock) => _unlock is UnlockableMission).Cast<UnlockableMission>();
        public IEnumerable<UnlockableChat> AllUnlockableChats => AllUnlockables.Where((_unlock) => _unlock is UnlockableChat).Cast<UnlockableChat>();

        public IReadOnlyList<CharacterNames> BlinkOutOrder => blinkOutOrder;

        /// <summary>
        /// Null until a save with a version is loaded or SetVersion runs; dots in a loaded value
        /// are turned into dashes.
        /// </summary>
        public string loadedVersion { get; private set; }

        public LevelFile CurrentLevel
        {
            get { return currentLevel; }
            // Assigning the same level keeps the new ability names, and only a change clears them;
            // ResetProgress and LoadData write the field directly and so skip this clearing.
            set
            {
                if (currentLevel != value)
                {
                    currentLevel = value;
                    newAbilityNames.Clear();
                }
            }
        }

        public string wizardPositionLevel { get; private set; }
        /// <summary>
        /// Read-only wrappers over the live lists, so later recording or clearing shows through
        /// them.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<GridPosition> WizardPositions => wizardPositions.AsReadOnly();
        public System.Collections.ObjectModel.ReadOnlyCollection<CharacterNames> WizardPositionNames => wizardPositionNames.AsReadOnly();
        #endregion
        #region Methods
        protected override void Awake()
        {
            base.Awake();
            // The dictionary must exist before the helper calls below add to it.
            progressUnlocks = new Dictionary<string, Unlockable>();
            loadedVersion = null;
            currentLevel = LevelFile.none;
            campaignComplete = false;

            CreateCharacterUnlock(CharacterNames.NavySeer);
            CreateCharacterUnlock(CharacterNames.WitchCop);
            CreateCharacterUnlock(CharacterNames.RiotPriest);
            CreateCharacterUnlock(CharacterNames.NecroMedic);
            CreateCharacterUnlock(CharacterNames.Druid);
            CreateCharacterUnlock(CharacterNames.Monk);

            CreateCostumeUnlock(CharacterNames.RiotPriest, "2C");

            mapPanel = CreateFeatureUnlock("Map Panel");
            dreamsPanel = CreateFeatureUnlock("Mission Select Panel");
            chatPanel = CreateFeatureUnlock("Chat Panel");

            // Mission and chat assets share the dictionary with the built-in unlocks; the
            // "Mission" and "Chat" prefixes in their saveNames keep a mission and a chat with the
            // same asset name apart, but any exact clash makes Add throw.
            foreach (UnlockableMission asset in missionAssets.assets)
                progressUnlocks.Add(asset.saveName, asset);

            foreach (UnlockableChat asset in chatAssets.assets)
                progressUnlocks.Add(asset.saveName, asset);

            completedSideMissionLevels = new HashSet<string>();
            newSideMissions = new HashSet<string>();
            launchedChats = new HashSet<string>();
            newChats = new HashSet<string>();
            completedSpeeches = new HashSet<string>();
            blinkOutOrder = null;
        }
        /// <summary>
        /// Also true when no version was loaded, so a fresh manager counts as outdated; SaveData
        /// then writes its version as null instead of stamping it.
        /// </summary>
        public bool LoadedOutdatedVersion()
        {
            return loadedVersion == null || string.Compare(loadedVersion, minVersion) < 0;
        }
        /// <summary>
        /// Unlike LoadedOutdatedVersion, this returns false for a null version.
        /// </summary>
        public bool LoadedVersionNeedsFormatUpdate()
        {
            return loadedVersion != null && string.Compare(loadedVersion, newFormatVersion) < 0;
        }
        /// <summary>
        /// Records the running build's version, which SaveData then writes.
        /// </summary>
        public void SetVersion()
        {
            loadedVersion = Application.version;
        }

        /// <summary>
        /// Each helper registers the new unlockable under its saveName and returns it, so Awake can
        /// keep a reference, as it does for the panels.
        /// </summary>
        UnlockableCharacter CreateCharacterUnlock(CharacterNames _name)
        {
            UnlockableCharacter character = UnlockableCharacter.Create(_name);
            progressUnlocks.Add(character.saveName, character);
            return character;
        }
        UnlockableCostume CreateCostumeUnlock(CharacterNames _character, string _costumeName)
        {
            UnlockableCostume costume = UnlockableCostume.Create(_character, _costumeName);
            progressUnlocks.Add(costume.saveName, costume);
            return costume;
        }
        UnlockableFeature CreateFeatureUnlock(string _name)
        {
            UnlockableFeature feature = UnlockableFeature.Create(_name);
            progressUnlocks.Add(feature.saveName, feature);
            return feature;
        }

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public Unlockable GetUnlockableByName(string _name)
        {
            if (progressUnlocks.ContainsKey(_name))
                return progressUnlocks[_name];

            return null;
        }

        /// <summary>
        /// Scans every unlockable and keeps only character entries; returns false when the
        /// character has no entry at all.
        /// </summary>
        public bool IsCharacterUnlocked(CharacterNames _name)
        {
            return AllUnlockables.Select(_unlockable => _unlockable as UnlockableCharacter)
                                 .Where(_character => _character != null && _character.characterName == _name && _character.unlocked)
                                 .Any();
        }

        /// <summary>
        /// Locks every unlockable and clears the progress sets and positions, but leaves
        /// newSideMissions and newAbilityNames as they are; LoadData clears those separately.
        /// </summary>
        public override void ResetProgress()
        {
            campaignComplete = false;
            currentLevel = LevelFile.none;

            foreach (Unlockable unlockable in progressUnlocks.Values)
                unlockable.unlocked = false;

            completedSideMissionLevels.Clear();
            launchedChats.Clear();
            newChats.Clear();
            completedSpeeches.Clear();
            blinkOutOrder = null;
            ClearWizardPositions();
        }

        #region Missions
        public void ClearNewSideMissions()
        {
            newSideMissions.Clear();
        }
        /// <summary>
        /// Counts every name in the set without checking whether the mission is unlocked, unlike
        /// GetNewChatCount.
        /// </summary>
        public int GetNewMissionCount()
        {
            return newSideMissions.Count;
        }
        public bool IsNewSideMission(UnlockableMission _mission)
        {
            return newSideMissions.Contains(_mission.saveName);
        }
        /// <summary>
        /// Keyed by saveName; adding the same mission twice has no effect because the set holds
        /// each name once.
        /// </summary>
        public void NewSideMission(UnlockableMission _mission)
        {
            newSideMissions.Add(_mission.saveName);
        }
        #endregion
        #region Chats
        public void ClearNewChats()
        {
            newChats.Clear();
        }
        /// <summary>
        /// A chat counts only if it is unlocked, marked new and not yet launched; a chat that was
        /// marked new and then launched drops out of the count, even though it stays in newChats.
        /// </summary>
        public int GetNewChatCount()
        {
            int count = 0;
            foreach (UnlockableChat chat in AllUnlockableChats)
                if (chat.unlocked && IsNewChat(chat))
                    ++count;

            return count;
        }
        /// <summary>
        /// Launching outranks being new, so calling LaunchedChat is enough to clear the new flag
        /// without touching newChats.
        /// </summary>
        public bool IsNewChat(UnlockableChat _chat)
        {
            return newChats.Contains(_chat.saveName) && !launchedChats.Contains(_chat.saveName);
        }
        /// <summary>
        /// Returns true when the chat is not in launchedChats.
        /// </summary>
        public bool ChatNotYetLaunched(Unlockable _chat)
        {
            return !launchedChats.Contains(_chat.saveName);
        }
        public void LaunchedChat(UnlockableChat _chat)
        {
            launchedChats.Add(_chat.saveName);
        }
        public void NewChat(UnlockableChat _chat)
        {
            newChats.Add(_chat.saveName);
        }
        #endregion

        #region Speeches
        public bool IsSpeechCompleted(string _name)
        {
            return completedSpeeches.Contains(_name);
        }
        /// <summary>
        /// The union keeps each name once, so completing a speech again changes nothing.
        /// </summary>
        public void CompleteSpeeches(IEnumerable<string> _names)
        {
            completedSpeeches.UnionWith(_names);
        }
        #endregion

        /// <summary>
        /// Returns a copy for the current level, so callers can change it freely; any other level
        /// gets null rather than an empty list.
        /// </summary>
        public List<string> GetNewAbilityNames(LevelFile _level)
        {
            if (_level == currentLevel)
                return new List<string>(newAbilityNames);

            return null;
        }
        /// <summary>
        /// Ignored unless _level is the current level; the previous names are replaced, not merged.
        /// </summary>
        public void SetNewAbilityNames(LevelFile _level, IEnumerable<string> _abilityNames)
        {
            if (_level == currentLevel)
            {
                newAbilityNames.Clear();
                newAbilityNames.AddRange(_abilityNames);
            }
        }

        public void ClearBlinkOutOrder()
        {
            blinkOutOrder = null;
        }
        /// <summary>
        /// Copies the sequence, so later changes to the caller's collection do not affect the
        /// stored order.
        /// </summary>
        public void SetBlinkOutOrder(IEnumerable<CharacterNames> _order)
        {
            blinkOutOrder = new List<CharacterNames>(_order);
        }

        public void ClearNewAbilityNames()
        {
            newAbilityNames.Clear();
        }

        /// <summary>
        /// Clears first so both lists restart together, then adds one name and one grid position
        /// per wizard in Lists.RealWizards, keeping the two lists index-aligned.
        /// </summary>
        public void RecordWizardPositionsForLevel(string _level)
        {
            ClearWizardPositions();
            wizardPositionLevel = _level;

            foreach (Wizard w in Lists.RealWizards)
            {
                wizardPositionNames.Add(w.classSO.character);
                wizardPositions.Add(w.gridPosition);
            }
        }
        /// <summary>
        /// A null wizardPositionLevel is what SaveData checks to skip writing positions.
        /// </summary>
        public void ClearWizardPositions()
        {
            wizardPositionLevel = null;
            wizardPositions.Clear();
            wizardPositionNames.Clear();
        }

        #region ISaveableComponent
        public void SaveData(IDataBlockRecorder _writer)
        {
            // An outdated or missing loaded version is written back unchanged; only an up-to-date
            // save is restamped with the running version.
            if (!LoadedOutdatedVersion())
                SetVersion();

            _writer.WriteNullableData("version", loadedVersion);

            // Optional values are written only when they differ from the defaults LoadData falls
            // back to, so an absent key reads back as the same value.
            if (campaignComplete)
                _writer.WriteData("campaignComplete", true);

            if (currentLevel != LevelFile.none)
                _writer.WriteData("currentLevel", currentLevel.GetSaveDataString());

            if (newAbilityNames != null && newAbilityNames.Count > 0)
            {
                _writer.WriteComment("New Abilities");
                foreach (string name in newAbilityNames)
                    _writer.WriteListData("newAbility", name);
            }

            _writer.WriteComment("Unlockables");

            // Only unlocked entries are written; LoadData starts from everything locked, so
            // anything not listed stays locked.
            foreach (Unlockable unlockable in progressUnlocks.Values)
                if (unlockable.unlocked)
                    _writer.WriteListData("unlocked", unlockable.saveName);

            if (completedSideMissionLevels.Count > 0)
            {
                _writer.WriteComment("Side Missions");
                foreach (string completedLevel in completedSideMissionLevels)
                    _writer.WriteListData("sideMissionLevel", completedLevel);
            }

            foreach (string newMission in newSideMissions)
                _writer.WriteListData("newSideMission", newMission);

            _writer.WriteComment("Chats");
            foreach (string launched in launchedChats)
                _writer.WriteListData("chat", launched);

            foreach (string newChat in newChats)
                _writer.WriteListData("newChat", newChat);

            _writer.WriteComment("Speeches");
            foreach (string speech in completedSpeeches)
                _writer.WriteListData("speech", speech);

            // Null and empty are both skipped, which matches LoadData turning an empty list back
            // into null.
            if (blinkOutOrder != null && blinkOutOrder.Count > 0)
            {
                _writer.WriteComment("Blink Out Order");
                foreach (CharacterNames name in blinkOutOrder)
                    _writer.WriteListData("blinkOutOrder", name);
            }

            // Positions are written only together with a level name, and LoadData needs all three
            // keys before it restores any of them.
            if (!string.IsNullOrEmpty(wizardPositionLevel))
            {
                _writer.WriteComment("Wizard Positions");
                _writer.WriteData("wizardPositionLevel", wizardPositionLevel);

                foreach (CharacterNames name in wizardPositionNames)
                    _writer.WriteListData("wizardPositionName", name);

                foreach (GridPosition position in wizardPositions)
                    _writer.WriteListData("wizardPosition", position);
            }
        }
        public void LoadData(DataBlock _data)
        {
            // Resetting first locks every unlockable and empties the lists, so values absent from
            // the data end up at their defaults.
            ResetProgress();

            loadedVersion = _data.GetValueOrDefault("version", null);
            // Dots become dashes, so for example "1.2" becomes "1-2", the dash form that
            // minVersion and newFormatVersion use.
            if (loadedVersion != null)
                loadedVersion = loadedVersion.Replace('.', '-');

            campaignComplete = _data.GetBoolValueOrDefault("campaignComplete", false);

            string currentLevelName = _data.GetValueOrDefault("currentLevel", null);
            // A missing or empty entry leaves no current level.
            if (!string.IsNullOrEmpty(currentLevelName))
            {
                currentLevel = LevelFile.FromSaveDataString(currentLevelName);
            }
            else
            {
                currentLevel = LevelFile.none;
            }

            newAbilityNames.Clear();
            if (_data.ContainsKey("newAbility"))
            {
                DataList newAbilities = _data.FindList("newAbility");
                foreach (string name in newAbilities)
                    newAbilityNames.Add(name);
            }

            if (_data.ContainsKey("unlocked"))
            {
                DataList unlocks = _data.FindList("unlocked");
                // Names not in the dictionary are logged and skipped rather than failing the load.
                foreach (string name in unlocks)
                    if (progressUnlocks.ContainsKey(name))
                        progressUnlocks[name].unlocked = true;
                    else
                        Dev.LogWarning("SaveSystem", "Progress Manager found unknown Unlockable:", name);
            }


            completedSideMissionLevels.Clear();
            if (_data.ContainsKey("sideMissionLevel"))
            {
                DataList completedLevels = _data.FindList("sideMissionLevel");
                foreach (string completedLevel in completedLevels)
                    completedSideMissionLevels.Add(completedLevel);
            }

            newSideMissions.Clear();
            if (_data.ContainsKey("newSideMission"))
            {
                DataList newMissions = _data.FindList("newSideMission");
                foreach (string newMission in newMissions)
                    newSideMissions.Add(newMission);
            }

            launchedChats.Clear();
            if (_data.ContainsKey("chat"))
            {
                DataList launchedChatsData = _data.FindList("chat");
                foreach (string launched in launchedChatsData)
                    launchedChats.Add(launched);
            }

            newChats.Clear();
            if (_data.ContainsKey("newChat"))
            {
                DataList newChatsData = _data.FindList("newChat");
                foreach (string newChat in newChatsData)
                    newChats.Add(newChat);
            }

            completedSpeeches.Clear();
            if (_data.ContainsKey("speech"))
            {
                DataList speechData = _data.FindList("speech");
                foreach (string speech in speechData)
                    completedSpeeches.Add(speech);
            }

            // Built as a list and set back to null if nothing was read, so having no order has a
            // single representation.
            blinkOutOrder = new List<CharacterNames>();
            if (_data.ContainsKey("blinkOutOrder"))
            {
                DataList blinkOutOrderData = _data.FindList("blinkOutOrder");
                foreach (CharacterNames name in blinkOutOrderData.valuesAsEnum<CharacterNames>())
                    blinkOutOrder.Add(name);
            }
            if (blinkOutOrder.Count < 1)
                blinkOutOrder = null;

            // Restores positions only if all three keys exist; ResetProgress already emptied the
            // lists, so AddRange does not append to old entries.
            if (_data.ContainsKey("wizardPositionLevel") && _data.ContainsKey("wizardPositionName") && _data.ContainsKey("wizardPosition"))
            {
                wizardPositionLevel = _data.GetValueOrDefault("wizardPositionLevel", null);
                wizardPositionNames.AddRange(_data.FindList("wizardPositionName").valuesAsEnum<CharacterNames>());
                wizardPositions.AddRange(_data.FindList("wizardPosition").valuesAsGridPosition);
            }
        }
        /// <summary>
        /// No work is needed after loading; the method exists to satisfy ISaveableComponent.
        /// </summary>
        public void FinishLoadingData() { }
        #endregion
        #endregion
    }
}
