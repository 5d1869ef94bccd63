/*
 * Defines per-character side goals for levels, each derived from ConfidenceGoal or BeforeTurnGoal,
 * that supply a display name, an owning character and completion or failure checks. Many subscribe
 * to a named message in their constructor and unsubscribe in OnRemoved. They latch the inherited
 * irreversiblyCompleted flag, or their own irreversiblyFailed flag, when a matching event arrives.
 * Others poll shared state such as Managers.Turn, Lists or the level's objectives whenever
 * IsObjectiveComplete is queried. Editable thresholds are set in LevelEditorUI, clamped, and
 * stored through SaveData/LoadData under keys prefixed by SaveName. Run-time counters and flags
 * are written only outside the level editor, so a level saved from the editor loads with the
 * LoadData defaults for progress.
 */
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding {

    /// <summary>
    /// Counts enemies thrown out of windows by the WitchCop's Gale Grenade and latches completion
    /// once the count reaches enemiesNeeded.
    /// </summary>
    public class DefenestrateWithGaleGoal : ConfidenceGoal {
        /// <summary>
        /// Target count, editable in the level editor and clamped to 1..99 there.
        /// </summary>
        int enemiesNeeded;
        /// <summary>
        /// Run-time progress, raised only by OnPersonDefenestrated and zeroed by ResetProgress.
        /// </summary>
        int enemiesDefenestrated;

        public override CharacterNames character { get { return CharacterNames.WitchCop; } }
        public override string Description { get { return InstructionManager.defenestrateDescription; } }

        /// <summary>
        /// Subscribes immediately, so the goal counts events from the moment it is constructed
        /// until OnRemoved runs.
        /// </summary>
        public DefenestrateWithGaleGoal() {
            enemiesNeeded = 1;
            enemiesDefenestrated = 0;
            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        /// <summary>
        /// Undoes the constructor's subscription; the message name and handler here must match the
        /// ones used there.
        /// </summary>
        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override string goalName { get { return "Defenestrate " + Dev.CountStringPluralised(enemiesNeeded, "hostile") + " with Gale Grenade"; } }
        public override string progressString { get { return "(" + enemiesDefenestrated + " done)"; } }
        int turnSomeoneWasLastDefenestrated = -1;
        /// <summary>
        /// A defenestration counts only if the last used ability is the Gale Grenade, the victim is
        /// an Enemy, and the last person to act is the WitchCop. A defenestration by any other
        /// means is ignored.
        /// </summary>
        public void OnPersonDefenestrated(Person _person) {
            // The null check must come first, because the second call dereferences the same result
            // to read abilityName.
            if(Managers.Turn.GetLastUsedAbility(0) != null &&
                Managers.Turn.GetLastUsedAbility(0).abilityName == "GaleGrenade" &&
                _person is Enemy &&
                Managers.Turn.lastPersonToAct.classSO.character == CharacterNames.WitchCop
                ) {
                enemiesDefenestrated++;
                // Uses >= so that a count already at or past the target, for example one loaded
                // from a save, still completes. With enemiesNeeded 2, the second matching event
                // sets the latch.
                if(enemiesDefenestrated >= enemiesNeeded) {
                    irreversiblyCompleted = true;
                }
            }
        }
        /// <summary>
        /// Returns the latch only, so completion persists even if later events or ResetProgress
        /// lower the counter. Whether the latch clears is left to the base class.
        /// </summary>
        public override bool IsObjectiveComplete() {
            return irreversiblyCompleted;
        }

        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            // The |= keeps a change reported by the base editor UI even if this field is
            // unchanged.
            changed |= Dev.IntField("Enemies Needed", ref enemiesNeeded, 1);
            if(changed) {
                // Clamps only when something changed. Typing 0 becomes 1 and typing 150 becomes
                // 99.
                enemiesNeeded = Mathf.Clamp(enemiesNeeded, 1, 99);
            }
            return changed;
        }

        public override void ResetProgress() {
            base.ResetProgress();
            enemiesDefenestrated = 0;
            turnSomeoneWasLastDefenestrated = -1;
        }
        /// <summary>
        /// EnemiesNeeded is always written because it is level configuration. Progress is skipped
        /// in the editor so a saved level doesn't carry test-play progress.
        /// </summary>
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "EnemiesNeeded", enemiesNeeded);

            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "EnemiesDefenestrated", enemiesDefenestrated);
                _writer.WriteData(SaveName + "turnSomeoneWasLastDefenestrated", turnSomeoneWasLastDefenestrated);
            }
        }

        /// <summary>
        /// Missing keys fall back to the constructor's values, so a level saved from the editor
        /// loads with 0 defenestrated.
        /// </summary>
        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            enemiesNeeded = _data.GetIntValueOrDefault(SaveName + "EnemiesNeeded", 1);
            enemiesDefenestrated = _data.GetIntValueOrDefault(SaveName + "EnemiesDefenestrated", 0);
            turnSomeoneWasLastDefenestrated = _data.GetIntValueOrDefault(SaveName + "turnSomeoneWasLastDefenestrated", -1);
        }
    }

    /// <summary>
    /// Same counting scheme as the Gale Grenade goal, but matches the Druid's Pull ability and
    /// requires the Druid to be the last person to act.
    /// </summary>
    public class DefenestrateWithPullGoal : ConfidenceGoal {
        int enemiesNeeded;
        int enemiesDefenestrated;

        public override CharacterNames character { get { return CharacterNames.Druid; } }
        public override string Description { get { return InstructionManager.defenestrateDescription; } }

        public DefenestrateWithPullGoal() {
            enemiesNeeded = 1;
            enemiesDefenestrated = 0;
            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override string goalName { get { return "Defenestrate " + Dev.CountStringPluralised(enemiesNeeded, "hostile") + " with Pull"; } }
        public override string progressString { get { return "(" + enemiesDefenestrated + " done)"; } }
        int turnSomeoneWasLastDefenestrated = -1;
        /// <summary>
        /// All three conditions must hold: the last used ability is named "DruidPull", the victim
        /// is an Enemy, and the actor's class belongs to the Druid. A defenestration after any
        /// other ability doesn't count.
        /// </summary>
        public void OnPersonDefenestrated(Person _person) {
            if(Managers.Turn.GetLastUsedAbility(0) != null &&
                Managers.Turn.GetLastUsedAbility(0).abilityName == "DruidPull" &&
                _person is Enemy &&
                Managers.Turn.lastPersonToAct.classSO.character == CharacterNames.Druid
                ) {
                enemiesDefenestrated++;
                // With enemiesNeeded 3, the third qualifying Pull sets the latch; extra Pulls keep
                // incrementing the counter shown in progressString.
                if(enemiesDefenestrated >= enemiesNeeded) {
                    irreversiblyCompleted = true;
                }
            }
        }
        public override bool IsObjectiveComplete() {
            return irreversiblyCompleted;
        }

        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            changed |= Dev.IntField("Enemies Needed", ref enemiesNeeded, 1);
            if(changed) {
                enemiesNeeded = Mathf.Clamp(enemiesNeeded, 1, 99);
            }
            return changed;
        }

        public override void ResetProgress() {
            base.ResetProgress();
            enemiesDefenestrated = 0;
            turnSomeoneWasLastDefenestrated = -1;
        }
        /// <summary>
        /// Only the target is saved in editor mode; the defenestration count and turn field are
        /// saved only during play.
        /// </summary>
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "EnemiesNeeded", enemiesNeeded);

            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "EnemiesDefenestrated", enemiesDefenestrated);
                _writer.WriteData(SaveName + "turnSomeoneWasLastDefenestrated", turnSomeoneWasLastDefenestrated);
            }
        }

        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            enemiesNeeded = _data.GetIntValueOrDefault(SaveName + "EnemiesNeeded", 1);
            enemiesDefenestrated = _data.GetIntValueOrDefault(SaveName + "EnemiesDefenestrated", 0);
            turnSomeoneWasLastDefenestrated = _data.GetIntValueOrDefault(SaveName + "turnSomeoneWasLastDefenestrated", -1);
        }
    }

    /// <summary>
    /// Asks for totalCachesToDestroy weapon caches by a turn deadline from BeforeTurnGoal. Progress
    /// is read from the shared Managers.Turn.cachesDestroyed counter rather than counted locally.
    /// </summary>
    public class DestroyCachesByTurnGoal : BeforeTurnGoal {

        int totalCachesToDestroy;
        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }
        /// <summary>
        /// Chooses among three phrasings. Once the target is met or the goal has failed, it states
        /// the full target and deadline. On the last turn it says "this turn". Otherwise it names
        /// the remaining caches and turns. With 3 caches required, 1 destroyed and 3 turns left,
        /// the third format is used with 2 caches.
        /// </summary>
        public override string goalName {
            get {
                if(CachesRemaining < 1 || IsObjectiveFailed()) {
                    return string.Format("Destroy {0} by the end of turn {1}", Dev.CountStringPluralised(totalCachesToDestroy, "weapon cache"), ByEndOfTurnNumber);
                } else if(TurnsRemaining <= 1) {
                    return string.Format("Destroy at least {0} by the end of this turn", Dev.CountStringPluralised(CachesRemaining, "more weapon cache"));
                }
                return string.Format("Destroy at least {0} in the next {1}", Dev.CountStringPluralised(CachesRemaining, "more weapon cache"), Dev.CountStringPluralised(TurnsRemaining, "turn"));
            }
        }
        public override string progressString {
            get {
                // Returns an empty string before any cache is destroyed, so no progress text is
                // shown for zero.
                if(Managers.Turn.cachesDestroyed > 0) {
                    return string.Format("You've destroyed {0}", Managers.Turn.cachesDestroyed);
                }
                return "";
            }
        }

        /// <summary>
        /// Floors at 0 so overshooting doesn't yield a negative count. With a target of 2 and 4
        /// destroyed, this is 0 rather than -2.
        /// </summary>
        int CachesRemaining { get { return Mathf.Max(0, totalCachesToDestroy - Managers.Turn.cachesDestroyed); } }

        public DestroyCachesByTurnGoal() {
            totalCachesToDestroy = 1;
        }

        /// <summary>
        /// After the first success it returns early, so CheckCompletedEarly runs only on the call
        /// that first sets the latch.
        /// </summary>
        public override bool IsObjectiveComplete() {
            if(irreversiblyCompleted) {
                return true;
            }

            // Meeting the target counts only before the deadline expires; destroying the last
            // cache after expiry never completes the goal.
            irreversiblyCompleted = CachesRemaining <= 0 && !Expired;
            if(irreversiblyCompleted) {
                CheckCompletedEarly();
            }
            return irreversiblyCompleted;
        }

        /// <summary>
        /// Edits both values through raw text fields and reports a change by comparing them with
        /// their values on entry. The base editor UI is not called.
        /// </summary>
        public override bool LevelEditorUI() {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Turns");
            var oldTurns = ByEndOfTurnNumber;
            var oldCaches = totalCachesToDestroy;
            try {
                // The text field is limited to 3 characters. An empty or non-numeric entry makes
                // int.Parse throw FormatException, which resets the value to 1. A numeric entry is
                // clamped to 1..100.
                ByEndOfTurnNumber = int.Parse(GUILayout.TextField(ByEndOfTurnNumber.ToString(), 3));
                ByEndOfTurnNumber = Mathf.Clamp(ByEndOfTurnNumber, 1, 100);
            } catch(System.FormatException) {
                ByEndOfTurnNumber = 1;
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            {
                GUILayout.Label("Total Caches To Destroy");
                try {
                    totalCachesToDestroy = int.Parse(GUILayout.TextField(totalCachesToDestroy.ToString(), 3));
                    totalCachesToDestroy = Mathf.Clamp(totalCachesToDestroy, 1, 100);
                } catch(System.FormatException) {
                    totalCachesToDestroy = 1;
                }
            }
            GUILayout.EndHorizontal();

            // Returns true if either value differs from its value on entry, including a reset to 1
            // after a parse failure.
            return ByEndOfTurnNumber != oldTurns || totalCachesToDestroy != oldCaches;
        }
        /// <summary>
        /// Only the target count is stored; the deadline fields are left to the base class's
        /// SaveData.
        /// </summary>
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "totalCachesToDestroy", totalCachesToDestroy);
        }

        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            totalCachesToDestroy = _data.GetIntValueOrDefault(SaveName + "totalCachesToDestroy", 1);
        }
    }

    /// <summary>
    /// Completes whenever the shared destroyed-cache count reaches totalCachesToDestroy, with no
    /// deadline and no latch.
    /// </summary>
    public class DestroyMoreCachesGoal : ConfidenceGoal {

        int totalCachesToDestroy;
        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }
        public override string goalName { get { return "Destroy " + Dev.CountStringPluralised(totalCachesToDestroy, "weapon cache"); } }
        public override string progressString {
            get {
                return string.Format("{0} destroyed", Managers.Turn.cachesDestroyed);
            }
        }

        /// <summary>
        /// Not floored, so it goes negative on overshoot. With a target of 2 and 3 destroyed it is
        /// -1, which still satisfies the &lt;= 0 test below.
        /// </summary>
        int CachesRemaining { get { return totalCachesToDestroy - Managers.Turn.cachesDestroyed; } }

        public DestroyMoreCachesGoal() {
            totalCachesToDestroy = 1;
        }

        /// <summary>
        /// Recomputed on every call from Managers.Turn.cachesDestroyed, so the result follows that
        /// counter rather than a stored flag.
        /// </summary>
        public override bool IsObjectiveComplete() {
            return CachesRemaining <= 0;
        }

        public override bool LevelEditorUI() {
            GUILayout.BeginHorizontal();
            var old = totalCachesToDestroy;
            GUILayout.Label("Total Caches To Destroy");
            try {
                // The same parse-and-clamp rule as the deadline goal: a blank or non-numeric field
                // resets to 1, and other values are clamped to 1..100.
                totalCachesToDestroy = int.Parse(GUILayout.TextField(totalCachesToDestroy.ToString(), 3));
                totalCachesToDestroy = Mathf.Clamp(totalCachesToDestroy, 1, 100);
            } catch(System.FormatException) {
                totalCachesToDestroy = 1;
            }
            GUILayout.EndHorizontal();
            return old != totalCachesToDestroy;
        }
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "totalCachesToDestroy", totalCachesToDestroy);
        }

        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            totalCachesToDestroy = _data.GetIntValueOrDefault(SaveName + "totalCachesToDestroy", 1);
        }
    }

    /// <summary>
    /// Succeeds if the Warlock character is still in play when the vault stash drops, and fails if
    /// the Warlock leaves play before that.
    /// </summary>
    public class DontKillWarlockGoal : ConfidenceGoal {
        public override CharacterNames character { get { return CharacterNames.WitchCop; } }
        public override string goalName { get { return "Don't even bother to take down Steve Clark"; } }

        public DontKillWarlockGoal() {
            // Subscribes to the parameterless form of the message, so the handler receives no
            // payload.
            Managers.Message.StartListening("VaultStashDropped", WarlockCheck);
        }
        public override void OnRemoved() {
            Managers.Message.StopListening("VaultStashDropped", WarlockCheck);
        }
        /// <summary>
        /// Latches completion only if the Warlock is found in gameplay at the moment of the
        /// message. A stash drop after the Warlock is gone leaves the latch unset.
        /// </summary>
        void WarlockCheck() {
            if(Managers.Characters.FindCharacterInGameplay(CharacterNames.Warlock) != null) {
                irreversiblyCompleted = true;
            }
        }

        /// <summary>
        /// Fails while the Warlock is absent and completion has not latched. Once latched, removing
        /// the Warlock no longer fails the goal.
        /// </summary>
        public override bool IsObjectiveFailed() {
            return Managers.Characters.FindCharacterInGameplay(CharacterNames.Warlock) == null && !irreversiblyCompleted;
        }

        /// <summary>
        /// Has no settings to edit, so it always reports no change.
        /// </summary>
        public override bool LevelEditorUI() {
            return false;
        }
    }

    /// <summary>
    /// Requires that no enemy door be sealed before the BeforeTurnGoal deadline; sealing one
    /// earlier fails the goal.
    /// </summary>
    public class DontSealDoorsGoal : BeforeTurnGoal {
        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }

        public override string goalName { get { return string.Format("Don't seal any doors before the end of turn {0}", ByEndOfTurnNumber); } }

        public DontSealDoorsGoal() {
            // Sets the deadline field inherited from BeforeTurnGoal.
            beforeTurnNumber = 2;
        }
        /// <summary>
        /// Scans Lists.EnemyDoors and returns on the first sealed door. An empty list gives false,
        /// so a level without enemy doors can't fail this goal.
        /// </summary>
        bool AnyDoorsSealed() {
            foreach(var door in Lists.EnemyDoors) {
                if(door.IsSealed) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After the latch, sealing doors can no longer fail the goal. Before it, any sealed door
        /// fails it.
        /// </summary>
        public override bool IsObjectiveFailed() {
            if(irreversiblyCompleted) {
                return false;
            }
            return AnyDoorsSealed();
        }

        public override bool IsObjectiveComplete() {
            // Diagnostic output under the "ExpiredGoal" category, logging the inputs this check
            // uses.
            Dev.Log("ExpiredGoal", "doors sealed?", AnyDoorsSealed(), "Expired?", Expired, "irreversiblyCompleted", irreversiblyCompleted);
            Dev.Log("ExpiredGoal", " Managers.Turn.turnCount", Managers.Turn.turnsCompleted, "before", beforeTurnNumber, "byEnd", ByEndOfTurnNumber);
            // No door sealed right now, which is not yet permanent success.
            var completeForNow = !AnyDoorsSealed();
            // Success latches only once the deadline has expired with no door sealed; after that,
            // later sealing is ignored by both checks.
            if(completeForNow && Expired) {
                irreversiblyCompleted = true;
            }

            // Before expiry, the goal also reports complete if no door is sealed and the level's
            // objectives report all complete, so finishing the level early can count.
            return irreversiblyCompleted || (completeForNow && Managers.Level.objectives.AllObjectivesComplete()); 
        }
    }

    /// <summary>
    /// Completes when the level is finished before the BeforeTurnGoal deadline expires; nothing is
    /// latched, so the check is re-evaluated on each call.
    /// </summary>
    public class FinishBeforeTurnGoal : BeforeTurnGoal {
        public override CharacterNames character { get { return CharacterNames.WitchCop; } }
        /// <summary>
        /// Shows the last allowed turn as beforeTurnNumber - 1, so beforeTurnNumber 4 displays
        /// "turn 3".
        /// </summary>
        public override string goalName { get { return string.Format("Finish by the end of turn {0}", beforeTurnNumber - 1); } }
        /// <summary>
        /// Early completion requires the inherited Early flag as well as current completion, so it
        /// is recomputed on each read.
        /// </summary>
        public override bool CompletedEarly { get { return IsObjectiveComplete() && Early; } }

        public FinishBeforeTurnGoal() {
        }

        public override bool IsObjectiveComplete() {
            return Managers.Turn.LevelIsComplete() && !Expired;
        }
    }

    /// <summary>
    /// Reuses the finish-by-turn logic unchanged; only the owning character differs.
    /// </summary>
    public class FinishBeforeTurnGoalPriest: FinishBeforeTurnGoal {

        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }

        public FinishBeforeTurnGoalPriest() {
        }
    }

    /// <summary>
    /// Reuses the finish-by-turn logic unchanged; only the owning character differs.
    /// </summary>
    public class FinishBeforeTurnGoalSeer : FinishBeforeTurnGoal {

        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        public FinishBeforeTurnGoalSeer() {
        }
    }

    /// <summary>
    /// Latches completion the first time a person of the Pyromancer class is hit by ghost traffic.
    /// </summary>
    public class GhostCarPyroGoal : ConfidenceGoal {

        public override CharacterNames character { get { return CharacterNames.NecroMedic; } }

        public GhostCarPyroGoal() {
            Managers.Message.StartListening<Person>("GhostCarHit", OnGhostCarHit);
        }
        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("GhostCarHit", OnGhostCarHit);
        }
        public override string goalName {
            get { return "Let the Less Lethal Pyromancer get hit by ghost traffic"; }
        }

        /// <summary>
        /// Checks only the victim's class character, not allegiance, so any Pyromancer hit
        /// satisfies the goal.
        /// </summary>
        public void OnGhostCarHit(Person _person) {
            if(_person.classSO.character == CharacterNames.Pyromancer) {
                irreversiblyCompleted = true;
            }
        }

        public override bool IsObjectiveComplete() {

            return irreversiblyCompleted;
        }
    }

    /// <summary>
    /// Completes when a single Spectral Skull reports at least hitsNeeded hits; hits are not added
    /// up across shots.
    /// </summary>
    public class GhostShotHitGoal : ConfidenceGoal {
        int hitsNeeded;

        public override CharacterNames character { get { return CharacterNames.NecroMedic; } }

        public override string goalName { get { return string.Format("Hit {0} enemies with a single Spectral Skull", hitsNeeded); } }

        public GhostShotHitGoal() {
            hitsNeeded = 1;
            // The hit count arrives as a string payload and is parsed in the handler.
            Managers.Message.StartListening<string>("GhostShotHits", OnGhostShotUsed);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<string>("GhostShotHits", OnGhostShotUsed);
        }

        /// <summary>
        /// With hitsNeeded 3, messages "2" then "2" leave the goal incomplete, while a later "3" or
        /// "4" latches it.
        /// </summary>
        void OnGhostShotUsed(string _hitString) {
            int hits;
            if(int.TryParse(_hitString, out hits)) {
                if(hits >= hitsNeeded) {
                    irreversiblyCompleted = true;
                }
            } else {
                // A payload that isn't an integer, such as an empty string, is logged as an error
                // and changes nothing.
                Dev.LogError("Message", "GhostShotHits message sent with non-int value:", _hitString);
            }
        }

        public override bool IsObjectiveComplete() {
            return irreversiblyCompleted;
        }

        /// <summary>
        /// Combines the base editor's change flag with this field's and clamps hitsNeeded to 1..99
        /// only when something changed.
        /// </summary>
        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            changed |= Dev.IntField("Hits Needed", ref hitsNeeded, 3);
            if(changed) {
                hitsNeeded = Mathf.Clamp(hitsNeeded, 1, 99);
            }
            return changed;
        }
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "HitsNeeded", hitsNeeded);
        }
        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            // Defaults to 1 when the key is missing, matching the constructor.
            hitsNeeded = _data.GetIntValueOrDefault(SaveName + "HitsNeeded", 1);
        }
    }

    /// <summary>
    /// Latches completion when a single attack reports at least damageNeeded bonus Brittle damage.
    /// </summary>
    public class GlobbedDamageGoal : ConfidenceGoal {
        int damageNeeded;

        public override CharacterNames character { get { return CharacterNames.Druid; } }

        public GlobbedDamageGoal() {
            // Defaults to 3, the same fallback LoadData uses for a missing key.
            damageNeeded = 3;
            Managers.Message.StartListening<string>("GlobbedDamage", OnGlobbedDamage);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<string>("GlobbedDamage", OnGlobbedDamage);
        }

        public override string goalName { get { return string.Format("Add {0} bonus Brittle damage to a single attack", damageNeeded); } }

        int bestSoFar;

        /// <summary>
        /// Each message is judged alone. With damageNeeded 3, a message of "2" does nothing and "3"
        /// latches completion. Unparseable payloads are logged and ignored.
        /// </summary>
        public void OnGlobbedDamage(string _damageString) {
            int damage;
            if(int.TryParse(_damageString, out damage)) {
                if(damage >= damageNeeded) {
                    irreversiblyCompleted = true;
                }
            } else {
                Dev.LogError("Message", "GlobbedDamage message sent with non-int value:", _damageString);
            }
        }


        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            // Clamping to 1..99 happens only when the base UI or this field reports a change.
            changed |= Dev.IntField("Damage Needed", ref damageNeeded, 3);
            if(changed) {
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }
            return changed;
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "DamageNeeded", damageNeeded);
        }
        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            damageNeeded = _data.GetIntValueOrDefault(SaveName + "DamageNeeded", 3);
        }
    }

    /// <summary>
    /// Counts collisions of enemy-side persons with the riot block, latching completion at
    /// timesRequired.
    /// </summary>
    public class HitRiotBlockGoal : ConfidenceGoal {
        int timesRequired;
        int timesHit;

        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }

        public override string goalName { get { return "Have enemies collide with your riot block " + Dev.CountStringPluralised(timesRequired, "time"); } }
        public override string progressString { get { return string.Format("{0} done", timesHit); } }

        public HitRiotBlockGoal() {
            timesRequired = 3;
            Managers.Message.StartListening<Person>("HitRiotBlock", OnRiotBlockHit);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("HitRiotBlock", OnRiotBlockHit);
        }

        /// <summary>
        /// Only persons with Enemies allegiance count; collisions by other sides don't advance
        /// progress.
        /// </summary>
        public void OnRiotBlockHit(Person _person) {
            if(_person.allegiance == Allegiance.Enemies) {
                timesHit++;
                // With timesRequired 3, the third enemy collision latches completion; later hits
                // still raise the progress count.
                if(timesHit >= timesRequired) {
                    irreversiblyCompleted = true;
                }
            }
        }
        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            changed |= Dev.IntField("Times Required", ref timesRequired, 3);
            if(changed) {
                timesRequired = Mathf.Clamp(timesRequired, 1, 99);
            }
            return changed;
        }

        /// <summary>
        /// Zeros the collision count after the base reset; the timesRequired setting is kept.
        /// </summary>
        public override void ResetProgress() {
            base.ResetProgress();
            timesHit = 0;
        }
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "TimesRequired", timesRequired);
            // The hit count is saved only during play, so an editor-saved level reloads with
            // timesHit 0 from the LoadData default.
            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "TimesHit", timesHit);
            }
        }

        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            timesRequired = _data.GetIntValueOrDefault(SaveName + "TimesRequired", 3);
            timesHit = _data.GetIntValueOrDefault(SaveName + "TimesHit", 0);
        }
    }

    /// <summary>
    /// Fails permanently the first time any enemy fires, and completes only when the level is
    /// finished with no enemy having fired.
    /// </summary>
    public class NoEnemiesFireGoal : ConfidenceGoal {
        /// <summary>
        /// Failure latch, set by OnEnemyFired and cleared only by ResetProgress or by loading a
        /// save.
        /// </summary>
        protected bool irreversiblyFailed;

        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        public override string goalName { get { return "Finish the level without letting any enemies attack"; } }

        public NoEnemiesFireGoal() {
            Managers.Message.StartListening<Person>("EnemyFired", OnEnemyFired);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("EnemyFired", OnEnemyFired);
        }

        /// <summary>
        /// The payload is ignored; any EnemyFired message fails the goal.
        /// </summary>
        public void OnEnemyFired(Person _user) {
            irreversiblyFailed = true;
        }

        public override bool IsObjectiveFailed() {
            return irreversiblyFailed;
        }

        /// <summary>
        /// Needs both a finished level and no enemy fire. Finishing after any enemy has fired
        /// leaves the goal failed rather than complete.
        /// </summary>
        public override bool IsObjectiveComplete() {
            return Managers.Turn.LevelIsComplete() && !irreversiblyFailed;
        }

        public override void ResetProgress() {
            base.ResetProgress();
            irreversiblyFailed = false;
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            // The failure flag is play-time state, so it is skipped when saving from the editor
            // and loads as false there.
            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "irreversiblyFailed", irreversiblyFailed);
            }
        }
        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            irreversiblyFailed = _data.GetBoolValueOrDefault(SaveName + "irreversiblyFailed", false);
        }
    }

    /// <summary>
    /// Fails permanently if anyone on the wizard side other than the RiotPriest character takes
    /// positive damage, and completes when the level finishes without such damage.
    /// </summary>
    public class OnlyDallTakeDamageGoal : ConfidenceGoal {
        protected bool irreversiblyFailed;

        public override CharacterNames character { get { return CharacterNames.RiotPriest; } }

        public override string goalName { get { return "Let no-one on your side take damage except Dall"; } }

        public OnlyDallTakeDamageGoal() {
            Managers.Message.StartListening<DamageInfo>("PersonDamaged", OnPersonDamaged);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<DamageInfo>("PersonDamaged", OnPersonDamaged);
        }

        /// <summary>
        /// Damage of 0 never fails the goal. Victims on other sides, the RiotPriest character, and
        /// persons with the "Hacked" condition are exempt.
        /// </summary>
        public void OnPersonDamaged(DamageInfo _info) {
            if(_info.damage > 0 && _info.victim.allegiance == Allegiance.Wizards &&
                _info.victim.classSO.character != CharacterNames.RiotPriest &&
                !_info.victim.conditions.HasCondition("Hacked")) {
                // The cast yields null for non-Wizard victims, which then fall through to the
                // failure branch.
                Wizard wiz = _info.victim as Wizard;
                if(wiz != null && wiz.illusion) {
                    // Boss Illusion Wizards aren't real
                } else {
                    irreversiblyFailed = true;
                }
            }
        }

        public override bool IsObjectiveFailed() {
            return irreversiblyFailed;
        }

        /// <summary>
        /// Completion requires a finished level with the failure latch unset, so one qualifying hit
        /// rules out success for the rest of the level.
        /// </summary>
        public override bool IsObjectiveComplete() {
            return Managers.Turn.LevelIsComplete() && !irreversiblyFailed;
        }

        public override void ResetProgress() {
            base.ResetProgress();
            irreversiblyFailed = false;
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            // Only the play-time failure flag is saved, and only outside the editor.
            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "irreversiblyFailed", irreversiblyFailed);
            }
        }
        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            irreversiblyFailed = _data.GetBoolValueOrDefault(SaveName + "irreversiblyFailed", false);
        }
    }

    /// <summary>
    /// Completes if a bomb is placed before the BeforeTurnGoal deadline expires, latching so that
    /// later expiry doesn't undo it.
    /// </summary>
    public class PlantBombByEndOfTurnGoal : BeforeTurnGoal {
        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        /// <summary>
        /// Displays the last allowed turn as beforeTurnNumber - 1, the same convention as the
        /// finish-by-turn goal.
        /// </summary>
        public override string goalName { get { return string.Format("Help Moss plant the bomb by the end of turn {0}", beforeTurnNumber - 1); } }

        /// <summary>
        /// Returns early once latched, so CheckCompletedEarly runs only on the call that first
        /// detects the placed bomb.
        /// </summary>
        public override bool IsObjectiveComplete() {
            if(irreversiblyCompleted) {
                return true;
            }

            // A bomb placed after the deadline has expired leaves the latch false, and it stays
            // false while Expired holds.
            irreversiblyCompleted = Lists.BombPlaced() && !Expired;
            if(irreversiblyCompleted) {
                CheckCompletedEarly();
            }
            return irreversiblyCompleted;
        }
    }

    /// <summary>
    /// Counts predictive shots that hit enemy reinforcements and latches completion at
    /// timesRequired.
    /// </summary>
    public class PredictiveReinforcementGoal : ConfidenceGoal {
        int timesRequired;
        int timesDone;

        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        public override string goalName { get { return "Hit an enemy reinforcement with predictive shot before they act, " + Dev.CountStringPluralised(timesRequired, "time"); } }
        public override string progressString { get { return string.Format("{0} done", timesDone); } }

        public PredictiveReinforcementGoal() {
            timesRequired = 3;
            Managers.Message.StartListening<Person>("PredictiveShotReinforcement", OnPredictiveShotReinforcement);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<Person>("PredictiveShotReinforcement", OnPredictiveShotReinforcement);
        }

        /// <summary>
        /// Only Enemies allegiance counts. With timesRequired 3, the third qualifying message sets
        /// the latch.
        /// </summary>
        public void OnPredictiveShotReinforcement(Person _person) {
            if(_person.allegiance == Allegiance.Enemies) {
                timesDone++;
                if(timesDone >= timesRequired) {
                    irreversiblyCompleted = true;
                }
            }
        }
        public override bool LevelEditorUI() {
            bool changed = base.LevelEditorUI();
            changed |= Dev.IntField("Times Required", ref timesRequired, 3);
            if(changed) {
                timesRequired = Mathf.Clamp(timesRequired, 1, 99);
            }
            return changed;
        }

        /// <summary>
        /// Zeros the counter after the base reset while keeping the editable target.
        /// </summary>
        public override void ResetProgress() {
            base.ResetProgress();
            timesDone = 0;
        }
        public override void SaveData(SaveSystem.IDataBlockRecorder _writer) {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "TimesRequired", timesRequired);
            // The counter is stored only during play; editor saves keep just the target, and
            // timesDone loads as 0.
            if(!Managers.Save.inLevelEditor) {
                _writer.WriteData(SaveName + "TimesDone", timesDone);
            }
        }

        public override void LoadData(SaveSystem.DataBlock _data) {
            base.LoadData(_data);
            timesRequired = _data.GetIntValueOrDefault(SaveName + "TimesRequired", 3);
            timesDone = _data.GetIntValueOrDefault(SaveName + "TimesDone", 0);
        }
    }

    /// <summary>
    /// Marks itself as a finale goal and latches completion when a predictive shot targets the
    /// LivKennedyBoss type.
    /// </summary>
    public class PredictiveShotFinaleGoal : ConfidenceGoal {

        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        public PredictiveShotFinaleGoal() {
            // Subscribes to the same message as the other predictive shot goal; each instance
            // registers its own handler.
            Managers.Message.StartListening<TargetableObject>("PredictiveShotFired", OnPredictiveShotFired);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<TargetableObject>("PredictiveShotFired", OnPredictiveShotFired);
        }

        public override bool isFinaleGoal { get { return true; } }

        public override string goalName { get { return "Hit Liv with Predictive Bolt"; } }

        /// <summary>
        /// Uses a type test, so a null target or any other target type leaves the goal unchanged.
        /// </summary>
        public void OnPredictiveShotFired(TargetableObject _target) {
            if(_target is LivKennedyBoss) {
                irreversiblyCompleted = true;
            }
        }
    }

    /// <summary>
    /// Latches completion if a predictive shot fires while it is the wizards' turn, whatever the
    /// target.
    /// </summary>
    public class PredictiveShotGoal : ConfidenceGoal {
        public override CharacterNames character { get { return CharacterNames.NavySeer; } }

        public PredictiveShotGoal() {
            Managers.Message.StartListening<TargetableObject>("PredictiveShotFired", OnPredictiveShotFired);
        }

        public override void OnRemoved() {
            Managers.Message.StopListening<TargetableObject>("PredictiveShotFired", OnPredictiveShotFired);
        }

        public override string goalName { get { return "Cause Predictive Bolt to fire <i>before</i> the Foresee phase"; } }

        /// <summary>
        /// The target payload is ignored; only the turn state at the moment the shot fires decides
        /// the result.
        /// </summary>
        public void OnPredictiveShotFired(TargetableObject _target) {
            if(Managers.Turn.IsWizardTurn()) {
                irreversiblyCompleted = true;
            }
        }

        /// <summary>
        /// Returns the latch, so success persists after the wizard turn ends.
        /// </summary>
        public override bool IsObjectiveComplete() {
            return irreversiblyCompleted;
        }
    }
}
