/*
 * Keeps the player's perk state: which perks are acquired, each character's unspent and lifetime
 * perk points, and respec points, and saves and loads all of it. Awake builds a map from save name
 * to perk asset, and the acquired sets store only save names, so every query resolves names back
 * through GetByName. There are two acquired sets, a permanent one and a temporary one; the
 * temporary one is read while UseTemporaryPerks holds and is seeded by copying the permanent set.
 * Stage rewards top each character up to the total the experience data says they have earned so
 * far. PerkScene turns a camera between character stands on the perk screen, and
 * PerkSceneCharacter switches each stand between its active and inactive objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.UI;

namespace Wizards.Perks
{
    public class PerkManager : SaveProgressBehaviour, ISaveableComponent
    {
        public PerkListSO perkList = null;
        public ExperienceDataSO experienceData;

        /// <summary>
        /// Raised only through AddRespecPoints, set to zero by ResetProgress and restored from the
        /// "respecPoints" key on load.
        /// </summary>
        public int respecPoints { get; private set; }

        /// <summary>
        /// Reads the raw balances rather than GetPerkPoints, so a character with points but no perk
        /// left to buy still counts here.
        /// </summary>
        public bool AnyCharacterHasPoints => perkPoints.Values.Any(_val => _val > 0);

        [Header("Special Perks")]
        public SpecialPerk falseProphetCanAttack;
        public SpecialPerk falseProphetUseAbilities;
        public SpecialPerk falseProphetCanInteract;
        public SpecialPerk falseProphetCopyHealth;

        /// <summary>
        /// Keyed by SaveName; when two assets share a save name, the first one in the perk list is
        /// kept.
        /// </summary>
        private Dictionary<string, CharacterPerk> saveNameMap;
        private HashSet<string> acquiredPerkNames;
        /// <summary>
        /// Same shape as acquiredPerkNames but holds the perks used while UseTemporaryPerks is
        /// true; saved under "tempAcquiredPerk".
        /// </summary>
        private HashSet<string> tempAcquiredPerkNames;
        /// <summary>
        /// Unspent balance per character; negative amounts passed to AddPerkPoints lower it.
        /// </summary>
        private Dictionary<CharacterNames, int> perkPoints;
        /// <summary>
        /// Lifetime points awarded per character; refunds and negative amounts are not added, so
        /// AddPerkPointsToCharacters can compare against it.
        /// </summary>
        private Dictionary<CharacterNames, int> totalPerkPoints;

        public IEnumerable<CharacterPerk> AllPerks => saveNameMap.Values;

        /// <summary>
        /// Names that no longer resolve are dropped, with a warning logged by GetByName. The sort
        /// is stable, so apart from putting ProgressAddAbilityPerk first it keeps the set's own
        /// order.
        /// </summary>
        public IEnumerable<CharacterPerk> AcquiredPerks => acquiredPerkNames
            .Select(_name => GetByName(_name))
            .ExcludeNull()
            .OrderByDescending(_perk => _perk is ProgressAddAbilityPerk); //need to do these first because we use the temporary ability deck

        public IEnumerable<CharacterPerk> TemporaryAcquiredPerks => tempAcquiredPerkNames
            .Select(_name => GetByName(_name))
            .ExcludeNull()
            .OrderByDescending(_perk => _perk is ProgressAddAbilityPerk); //need to do these first because we use the temporary ability deck

        /// <summary>
        /// Checks only the permanent acquired set, never the temporary one.
        /// </summary>
        public IEnumerable<CharacterPerk> AvailablePerks => AllPerks.Where(p => p.IsPurchasable() && p.PrereqsAndAbilityUnlocked() && !IsAcquired(p));
        public IEnumerable<CharacterPerk> AllProgressPerks => AllPerks.Where(p => p is ProgressPerk);
        public IEnumerable<SingleLevelCharacterPerk> AllSingleLevelPerks => AllPerks.Select(p => p as SingleLevelCharacterPerk).ExcludeNull();
        public IEnumerable<CharacterPerk> AllCampaignGrantedPerks => AllPerks.Where(p => p.grantedInCampaign);

        public override string SaveName => "PerkManager";
        /// <summary>
        /// The getter has a side effect. Since &amp;&amp; binds tighter than ||, there are three
        /// cases: the in-game menu in quick perks mode, a gameplay stage in a flashback, or
        /// developer mode with temporary perks already present.
        /// </summary>
        public bool UseTemporaryPerks
        {
            get
            {
                bool useTemp = Mode.InGameMenu() && Managers.InGameMenu.MenuMode == MenuMode.quickPerks
                    || Managers.Stage.loadedStageType == StageType.Gameplay && Managers.Level.InFlashback
                    || Managers.Debug.DeveloperMode() && TemporaryAcquiredPerks.Any();
                // Seeds the empty temporary set from the permanent one the first time temporary
                // mode is seen. The developer-mode case needs temporary perks to exist already, so
                // only the other two cases can trigger the copy.
                if (useTemp && !TemporaryAcquiredPerks.Any() && AcquiredPerks.Any())
                {
                    CopyAcquiredPerksToTemp();
                }
                return useTemp;
            }
        }
        protected override void Awake()
        {
            base.Awake();

            saveNameMap = new Dictionary<string, CharacterPerk>();
            acquiredPerkNames = new HashSet<string>();
            tempAcquiredPerkNames = new HashSet<string>();
            perkPoints = new Dictionary<CharacterNames, int>();
            totalPerkPoints = new Dictionary<CharacterNames, int>();

            // Duplicate save names are logged and skipped instead of calling Add, which would
            // throw on a repeated key.
            foreach (CharacterPerk perk in perkList.perks)
            {
                if (saveNameMap.ContainsKey(perk.SaveName))
                {
                    Dev.LogError("Perks", "Duplicate SaveName" + perk.SaveName + "found in", perk.name, "and", saveNameMap[perk.SaveName].name);
                }
                else
                {
                    saveNameMap.Add(perk.SaveName, perk);
                }
            }
        }

        /// <summary>
        /// Returns null and logs a warning for an unknown name; a null name throws from the
        /// dictionary lookup.
        /// </summary>
        public CharacterPerk GetByName(string _saveName)
        {
            if (saveNameMap.ContainsKey(_saveName))
            {
                return saveNameMap[_saveName];
            }
            else
            {
                Dev.LogWarning("Perks", "No perk with SaveName:", _saveName, "if it's obsolete, leave it in the list but check the Disabled flag");
            }
            return null;
        }

        public IEnumerable<CharacterPerk> GetByCharacter(CharacterNames _character)
        {
            return saveNameMap.Values.Where(_perk => _perk.ApplicableCharacter == _character);
        }

        /// <summary>
        /// Adds up PurchaseCost over the character's acquired purchasable perks, checked in the
        /// temporary set when _temp is set. The cast result is dereferenced, so each perk for which
        /// IsPurchasable is true must be a PurchasablePerk.
        /// </summary>
        public int GetCharacterPurchasedPerkCost(CharacterNames _character, bool _temp = false)
        {
            return GetByCharacter(_character).Where(_perk => _perk.IsPurchasable() && IsAcquired(_perk, _temp)).Sum(_perk => (_perk as PurchasablePerk).PurchaseCost);
        }

        /// <summary>
        /// Counts perks still open to buy from the permanent set; GetPerkPoints uses this to cap
        /// the balance it reports.
        /// </summary>
        public int GetAvailablePerkCount(CharacterNames _character)
        {
            return GetByCharacter(_character).Where(_perk => _perk.IsPurchasable() && !IsAcquired(_perk) && _perk.PrereqsAndAbilityUnlocked()).Count();
        }

        public int GetCharacterPurchasablePerkCount(CharacterNames _character)
        {
            return GetByCharacter(_character).Where(_perk => _perk.IsPurchasable()).Count();
        }

        /// <summary>
        /// Starts from the class's base ability list with TakeCover removed, then adds the
        /// abilityMaster of each ProgressAddAbilityPerk. With _includeAllPerkUnlocks set, every
        /// such perk counts whether acquired or not; otherwise only those in the permanent set. The
        /// HashSet drops abilities that appear more than once.
        /// </summary>
        public IEnumerable<AbilitySO> GetCharacterAbilities(CharacterNames _character, bool _includeAllPerkUnlocks = false)
        {
            IEnumerable<CharacterPerk> perks = GetByCharacter(_character);

            if (!_includeAllPerkUnlocks)
            {
                perks = perks.Where(_perk => IsAcquired(_perk));
            }

            HashSet<AbilitySO> abilities = new HashSet<AbilitySO>(Managers.Characters.GetClassData(_character).abilityList.Where(_ability => _ability is not TakeCover));
            abilities.UnionWith(perks.Select(_perk => _perk as ProgressAddAbilityPerk).ExcludeNull().Select(_perk => _perk.abilityMaster).Distinct());
            return abilities;
        }

        /// <summary>
        /// Gathers each distinct ability that has an unlocked PurchasableAbilityPerk, in first-seen
        /// order; abilities whose perks are all locked are left out.
        /// </summary>
        public IEnumerable<AbilitySO> GetCharacterAbilitiesWithPurchasablePerks(CharacterNames _character)
        {
            IEnumerable<CharacterPerk> abilityPerks = GetByCharacter(_character).Where(_perk => _perk is PurchasableAbilityPerk);
            List<AbilitySO> abilities = new List<AbilitySO>();

            foreach (CharacterPerk abilityPerk in abilityPerks)
            {
                if (abilityPerk.PrereqsAndAbilityUnlocked())
                {
                    AbilitySO ability = (abilityPerk as PurchasableAbilityPerk).ApplicableAbility;

                    if (!abilities.Contains(ability))
                    {
                        Dev.Log("PerkPanels", "adding", ability, "from", abilityPerk.displayName);
                        abilities.Add(ability);
                    }
                }
            }

            return abilities;
        }

        /// <summary>
        /// The character's purchasable perks that are not tied to an ability.
        /// </summary>
        public IEnumerable<CharacterPerk> GetInnateCharacterPerks(CharacterNames _character)
        {
            return GetByCharacter(_character).Where(_perk => _perk is PurchasablePerk && !(_perk is AbilityPerk));
        }

        public IEnumerable<CharacterPerk> GetAbilityPerks(CharacterNames _character, AbilitySO _ability)
        {
            return GetByCharacter(_character).Select(_perk => _perk as AbilityPerk).ExcludeNull().
                Where(_perk => _perk is PurchasablePerk && _perk.ApplicableAbility == _ability);
        }

        /// <summary>
        /// Reads UseTemporaryPerks, so calling this can seed the temporary set as a side effect.
        /// </summary>
        public IEnumerable<CharacterPerk> GetAcquiredAbilityPerks(CharacterNames _character, AbilitySO _ability)
        {
            return GetByCharacter(_character).Select(_perk => _perk as AbilityPerk).ExcludeNull().
                Where(_perk => _perk is PurchasablePerk && _perk.ApplicableAbility == _ability && IsAcquired(_perk, UseTemporaryPerks));
        }

        /// <summary>
        /// Replaces the temporary contents rather than merging, so temporary-only perks are lost.
        /// </summary>
        public void CopyAcquiredPerksToTemp()
        {
            tempAcquiredPerkNames.Clear();
            tempAcquiredPerkNames.UnionWith(acquiredPerkNames);
        }

        public void ClearTemporaryPerks()
        {
            tempAcquiredPerkNames.Clear();
        }

        private HashSet<string> GetAcquiredPerks(bool _temp)
        {
            return _temp ? tempAcquiredPerkNames : acquiredPerkNames;
        }

        /// <summary>
        /// Goes through Managers.Perks, so the count follows UseTemporaryPerks the same way
        /// GetAcquiredAbilityPerks does.
        /// </summary>
        public int NumberOfPerksForAbility(AbilitySO ability, CharacterNames character)
        {
            return Managers.Perks.GetAcquiredAbilityPerks(character, ability).Count();
        }

        /// <summary>
        /// A null perk is logged as an error and reported as not acquired.
        /// </summary>
        public bool IsAcquired(CharacterPerk _perk, bool _temp = false)
        {
            if (_perk != null)
            {
                return GetAcquiredPerks(_temp).Contains(_perk.SaveName);
            }
            else
            {
                Dev.LogError("Perks", "Missing Perk");
            }
            return false;
        }

        /// <summary>
        /// Only save names known to the map are stored; adding a perk that is already held changes
        /// nothing. _perk is dereferenced before any check, so it must not be null.
        /// </summary>
        public void AcquirePerk(CharacterPerk _perk, bool _temp = false)
        {
            if (saveNameMap.ContainsKey(_perk.SaveName))
            {
                GetAcquiredPerks(_temp).Add(_perk.SaveName);
            }
            else
            {
                Dev.LogError("Perks", "Tried to acquire non-existant perk:", _perk.SaveName);
            }
        }

        /// <summary>
        /// Removing a perk that is not held changes nothing; unknown save names are logged instead.
        /// </summary>
        public void UnacquirePerk(CharacterPerk _perk, bool _temp = false)
        {
            if (saveNameMap.ContainsKey(_perk.SaveName))
            {
                GetAcquiredPerks(_temp).Remove(_perk.SaveName);
            }
            else
            {
                Dev.LogError("Perks", "Tried to un-acquire non-existant perk:", _perk.SaveName);
            }
        }

        /// <summary>
        /// Reports the balance capped by the number of perks still available. For example, a
        /// balance of 5 with 2 buyable perks left reports 2, and a character with no entry reports
        /// 0.
        /// </summary>
        public int GetPerkPoints(CharacterNames _name)
        {
            if (perkPoints.ContainsKey(_name))
            {
                return Mathf.Min(perkPoints[_name], GetAvailablePerkCount(_name));
            }
            return 0;
        }

        /// <summary>
        /// Highest capped balance among characters that have an entry; 0 when there are none.
        /// </summary>
        public int GetMaxPerkPoints()
        {
            int maxPoints = 0;
            foreach (CharacterNames name in perkPoints.Keys)
            {
                maxPoints = Mathf.Max(maxPoints, GetPerkPoints(name));
            }
            return maxPoints;
        }

        /// <summary>
        /// Sums the capped balances, so points that cannot be spent are not counted.
        /// </summary>
        public int GetTotalPerkPointsToSpend()
        {
            int total = 0;

            foreach (CharacterNames name in perkPoints.Keys)
            {
                total += GetPerkPoints(name);
            }

            return total;
        }

        public int GetTotalPerkPoints(CharacterNames _name)
        {
            if (totalPerkPoints.ContainsKey(_name))
            {
                return totalPerkPoints[_name];
            }
            return 0;
        }

        /// <summary>
        /// Lifetime total minus the cost of perks in the temporary set. For example, a total of 6
        /// with temporary perks costing 2 and 3 gives 1. The result is not clamped and can be
        /// negative.
        /// </summary>
        public int GetTempPerkPoints(CharacterNames _name)
        {
            return GetTotalPerkPoints(_name) - GetCharacterPurchasedPerkCost(_name, true);
        }

        /// <summary>
        /// Both dictionaries get a zero entry first so the additions below never hit a missing key.
        /// For example, awarding 2 raises the balance and the total by 2, a refund of 1 raises only
        /// the balance, and -1 lowers only the balance.
        /// </summary>
        public void AddPerkPoints(CharacterNames _name, int _points = 1, bool _isRefund = false)
        {
            if (!perkPoints.ContainsKey(_name))
            {
                perkPoints.Add(_name, 0);
            }
            if (!totalPerkPoints.ContainsKey(_name))
            {
                totalPerkPoints.Add(_name, 0);
            }
            perkPoints[_name] = perkPoints[_name] + _points;
            if (_points > 0 && !_isRefund)
            {
                totalPerkPoints[_name] = totalPerkPoints[_name] + _points;
            }
        }

        /// <summary>
        /// Does nothing once Managers.Stage reports the last stage completed.
        /// </summary>
        public void AddRespecPoints(int _points = 1)
        {
            if (!Managers.Stage.LastStageCompleted)
            {
                respecPoints += _points;
            }
        }

        /// <summary>
        /// Tops each unlocked character up to the points earned by _stageID. For example, 4 earned
        /// with 3 already awarded adds 1, and 4 earned with 5 awarded adds 0 because of Mathf.Max.
        /// Perk points repeat safely for the same stage, but the respec point is added again on
        /// each call.
        /// </summary>
        public void AddPerkPointsToCharacters(string _stageID)
        {
            ExperienceStageData expData = experienceData.GenerateExperienceStageData(Managers.Stage.stageList, perkList);
            foreach (CharacterNames charName in Managers.Characters.UnlockedCharacterList)
            {
                int totalEarnedPoints = expData.TotalPerksUnlockedAtStage(charName, _stageID);
                int totalAwardedPoints = GetTotalPerkPoints(charName);
                AddPerkPoints(charName, Mathf.Max(0, totalEarnedPoints - totalAwardedPoints));
            }

            // The first perk stage gives no respec point; any later stage passed in gives one.
            string firstPerkMissionID = Managers.Stage.stageList.GetFirstStageOfType(StageType.Perks).stageID;
            if (_stageID != firstPerkMissionID)
            {
                AddRespecPoints(1);
            }
        }

        /// <summary>
        /// Finds the perks stage that ends at _stageID and lists each playable character whose
        /// earned total there is above zero. It returns an empty dictionary when there is no such
        /// stage.
        /// </summary>
        public Dictionary<CharacterNames, int> GetPerkProgressForStage(string _stageID)
        {
            Dictionary<CharacterNames, int> perkProgress = new Dictionary<CharacterNames, int>();
            var stage = Managers.Stage.stageList.GetStageOfTypeEndingAt(StageType.Perks, _stageID);
            if (stage != null)
            {
                ExperienceStageData expData = experienceData.GenerateExperienceStageData(Managers.Stage.stageList, perkList);
                foreach (CharacterNames charName in CharacterManager.PlayableCharacterList)
                {
                    int totalPoints = expData.TotalPerksUnlockedAtStage(charName, stage.stageID);
                    if (totalPoints > 0)
                    {
                        perkProgress.Add(charName, totalPoints);
                    }
                }
            }
            return perkProgress;
        }

        /// <summary>
        /// LoadData depends on this clearing everything, so its Add calls cannot hit keys that are
        /// already present.
        /// </summary>
        public override void ResetProgress()
        {
            respecPoints = 0;
            acquiredPerkNames.Clear();
            tempAcquiredPerkNames.Clear();
            perkPoints.Clear();
            totalPerkPoints.Clear();
        }

        /// <summary>
        /// Copies the matches into a list first, because AcquiredPerks enumerates acquiredPerkNames
        /// lazily and removing from the set during that enumeration would throw. Only the permanent
        /// set is touched, and no points are given back.
        /// </summary>
        public void ResetOnlyProgressPerks()
        {
            List<CharacterPerk> progressPerksAcquired = new List<CharacterPerk>(AcquiredPerks.Where(_perk => _perk is ProgressPerk));
            foreach (CharacterPerk perk in progressPerksAcquired)
            {
                UnacquirePerk(perk);
            }
        }

        /// <summary>
        /// Expected balance is the lifetime total minus one for each acquired purchasable perk of
        /// that character; PurchaseCost is not used. For example, a total of 5 with 3 such perks
        /// expects 2: a stored 1 is logged and raised to 2, and a stored 3 stays 3. Characters
        /// missing either entry are skipped.
        /// </summary>
        public void ValidatePerkCounts()
        {
            foreach (CharacterNames name in Managers.Characters.CharacterList)
            {
                if (totalPerkPoints.ContainsKey(name) && perkPoints.ContainsKey(name))
                {
                    int activePoints = totalPerkPoints[name];
                    Dev.Log("PerkRestore", "Restoring perk points for", name, "total", totalPerkPoints[name], "available", perkPoints[name]);
                    foreach (string nameString in acquiredPerkNames)
                    {

                        var perk = GetByName(nameString);
                        if (perk != null && perk.ApplicableCharacter == name)
                        {
                            Dev.Log("PerkRestore", "trying", perk);
                            if (perk != null && perk.IsPurchasable())
                            {
                                Dev.Log("PerkRestore", "purchasable, reducing", perk);
                                activePoints--;
                            }
                        }
                    }

                    if (activePoints != perkPoints[name])
                    {
                        Dev.LogError("PerkRestore", "Perk point mismatch! Current points:", perkPoints[name], "expected:", activePoints, "Using higher value.");
                    }
                    perkPoints[name] = Mathf.Max(perkPoints[name], activePoints);
                }
            }
        }

        /// <summary>
        /// Keys are built from the character name plus "PerkPoints" or "TotalPerkPoints", the same
        /// keys LoadData and LoadPerkProgressData read. CharacterNames.None entries are not
        /// written.
        /// </summary>
        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("respecPoints", respecPoints);
            _writer.WriteComment("Perks");
            foreach (string name in acquiredPerkNames)
            {
                _writer.WriteListData("acquiredPerk", name);
            }
            _writer.WriteComment("Temporary Perks (Used when replaying missions)");
            foreach (string name in tempAcquiredPerkNames)
            {
                _writer.WriteListData("tempAcquiredPerk", name);
            }
            _writer.WriteComment("Available Perk Points");
            foreach (CharacterNames name in perkPoints.Keys)
            {
                if (name != CharacterNames.None)
                {
                    _writer.WriteData(name + "PerkPoints", perkPoints[name]);
                }
            }
            _writer.WriteComment("Total Perk Points (Additive for entire campaign)");
            foreach (CharacterNames name in totalPerkPoints.Keys)
            {
                if (name != CharacterNames.None)
                {
                    _writer.WriteData(name + "TotalPerkPoints", totalPerkPoints[name]);
                }
            }
        }

        /// <summary>
        /// Perk names are loaded without checking them against the map; names that do not resolve
        /// are filtered out later by GetByName. Only characters in CharacterList have their points
        /// read.
        /// </summary>
        public void LoadData(DataBlock _data)
        {
            ResetProgress();
            respecPoints = _data.GetIntValueOrDefault("respecPoints", 0);

            if (_data.ContainsKey("acquiredPerk"))
            {
                DataList perkNames = _data.FindList("acquiredPerk");
                foreach (string name in perkNames)
                {
                    acquiredPerkNames.Add(name);
                }
            }
            if (_data.ContainsKey("tempAcquiredPerk"))
            {
                DataList perkNames = _data.FindList("tempAcquiredPerk");
                foreach (string name in perkNames)
                {
                    tempAcquiredPerkNames.Add(name);
                }
            }
            foreach (CharacterNames charName in Managers.Characters.CharacterList)
            {
                if (_data.ContainsKey("" + charName + "PerkPoints"))
                {
                    perkPoints.Add(charName, _data.GetIntValueOrDefault("" + charName + "PerkPoints", 0));
                }
                if (_data.ContainsKey("" + charName + "TotalPerkPoints"))
                {
                    totalPerkPoints.Add(charName, _data.GetIntValueOrDefault("" + charName + "TotalPerkPoints", 0));
                }
            }
        }

        /// <summary>
        /// Replaces points, respec points and the purchasable part of the permanent set from _data.
        /// The temporary set is emptied, and acquired perks that are not purchasable are kept.
        /// </summary>
        public void LoadPerkProgressData(DataBlock _data)
        {
            tempAcquiredPerkNames.Clear();
            perkPoints.Clear();
            totalPerkPoints.Clear();
            respecPoints = _data.GetIntValueOrDefault("respecPoints", 0);
            foreach (CharacterNames charName in Managers.Characters.CharacterList)
            {
                if (_data.ContainsKey("" + charName + "PerkPoints"))
                {
                    perkPoints.Add(charName, _data.GetIntValueOrDefault("" + charName + "PerkPoints", 0));
                }
                if (_data.ContainsKey("" + charName + "TotalPerkPoints"))
                {
                    totalPerkPoints.Add(charName, _data.GetIntValueOrDefault("" + charName + "TotalPerkPoints", 0));
                }
            }

            // Drops acquired purchasable perks; names that no longer resolve are kept, since
            // GetByName returns null for them.
            acquiredPerkNames.RemoveWhere(name =>
            {
                var perk = GetByName(name);
                return perk != null && perk.IsPurchasable();
            });

            // Only purchasable perks are taken from the saved list, so non-purchasable perks kept
            // above are not doubled or replaced.
            if (_data.ContainsKey("acquiredPerk"))
            {
                DataList perkNames = _data.FindList("acquiredPerk");
                foreach (string name in perkNames)
                {
                    CharacterPerk perk = GetByName(name);
                    if (perk != null && perk.IsPurchasable())
                    {
                        acquiredPerkNames.Add(name);
                    }
                }
            }
        }

        public void FinishLoadingData() { }
    }

    public class PerkScene : MonoBehaviour
    {
        public float transitionTime;

        [FormerlySerializedAs("cameraOrbit")]
        public Transform cameraTransform;

        [FormerlySerializedAs("rotationCurve")]
        public AnimationCurve transitionCurve;

        protected List<PerkSceneCharacter> characters = new List<PerkSceneCharacter>();
        protected PerkSceneCharacter currentCharacter;

        /// <summary>
        /// Shows a stand only when its character is unlocked, then snaps the camera to the start
        /// character with no animation. If no stand matches, neither the current character nor the
        /// camera changes.
        /// </summary>
        public virtual void Initialize(CharacterNames _startCharacter)
        {
            this.characters.Clear();
            this.characters.AddRange(GameObject.FindObjectsOfType<PerkSceneCharacter>());
            foreach (var c in this.characters)
            {
                bool isUnlocked = Managers.Characters.UnlockedCharacterList.Contains(c.character);
                c.SetActive(isUnlocked);
            }

            foreach (var c in this.characters)
            {
                if (c.character == _startCharacter)
                {
                    this.currentCharacter = c;
                    SetCharacterTransform(ref this.cameraTransform, this.currentCharacter);
                    break;
                }
            }
            UpdateAllCostumes();
        }

        /// <summary>
        /// Stopping running coroutines first means a new selection replaces a turn already in
        /// progress. An unknown name does nothing.
        /// </summary>
        public void SelectCharacter(CharacterNames _name)
        {
            foreach (var c in this.characters)
            {
                if (c.character == _name)
                {
                    StopAllCoroutines();
                    StartCoroutine(CharacterTransitionRoutine(c));
                    break;
                }
            }
        }

        /// <summary>
        /// Starts from the camera's current rotation, so an interrupted turn carries on smoothly.
        /// SlerpUnclamped lets curve values outside 0 to 1 overshoot the target. The last loop step
        /// can end before transitionTime, so the final assignment lands exactly on the target.
        /// </summary>
        protected virtual IEnumerator CharacterTransitionRoutine(PerkSceneCharacter _newCharacter)
        {
            if (this.currentCharacter != _newCharacter && _newCharacter != null)
            {
                this.currentCharacter = _newCharacter;

                Quaternion _start = this.cameraTransform.rotation;
                Quaternion _end = CharacterRotation(_newCharacter);

                for (float _timer = 0; _timer <= this.transitionTime; _timer += UnityEngine.Time.deltaTime)
                {
                    float _val = this.transitionCurve.Evaluate(_timer / this.transitionTime);
                    this.cameraTransform.rotation = Quaternion.SlerpUnclamped(_start, _end, _val);
                    yield return null;
                }
                this.cameraTransform.rotation = _end;
            }
        }

        /// <summary>
        /// Only yaw is set, as the negated offset; for example, an offset of 90 turns the camera to
        /// -90 degrees about Y.
        /// </summary>
        private Quaternion CharacterRotation(PerkSceneCharacter _char)
        {
            return Quaternion.Euler(0, -(_char.offset), 0);
        }

        protected virtual void SetCharacterTransform(ref Transform _transform, PerkSceneCharacter _char)
        {
            _transform.rotation = CharacterRotation(_char);
        }

        public void UpdateAllCostumes()
        {
            foreach (var c in this.characters)
            {
                Managers.Characters.SetCostumeArtPrefab(c);
            }
        }

        /// <summary>
        /// Applies the costume to every stand with that character, not only the first.
        /// </summary>
        public void ChangeCostume(CharacterNames _name, string _costumeName)
        {
            foreach (var c in this.characters)
            {
                if (c.character == _name)
                {
                    c.ChangeToCostume(_costumeName);
                }
            }
        }
    }

    public class PerkSceneCharacter : MonoBehaviour
    {
        public CharacterNames character;
        public GameObject active;
        public GameObject inactive;

        [FormerlySerializedAs("angle")]
        public float offset;
        /// <summary>
        /// Stands start hidden until PerkScene.Initialize turns on the unlocked ones.
        /// </summary>
        private void Awake()
        {
            SetActive(false);
        }

        /// <summary>
        /// A null or empty costume name, or a stand with no PersonArtPrefab on itself or its
        /// children, leaves the art unchanged.
        /// </summary>
        public void ChangeToCostume(string _costumeName)
        {
            if (!string.IsNullOrEmpty(_costumeName))
            {
                PersonArtPrefab artPrefab = GetComponentInChildren<PersonArtPrefab>();
                if (artPrefab != null)
                {
                    artPrefab.ChangeToCostume(_costumeName);
                }
            }
        }

        /// <summary>
        /// Keeps the two objects mutually exclusive: exactly one of them is shown.
        /// </summary>
        public void SetActive(bool _active)
        {
            active.SetActive(_active);
            inactive.SetActive(!_active);
        }
    }
}
