/*
 * Counts gameplay events toward achievements and unlocks each one through
 * Managers.Steam.SetAchievement once a threshold is reached. Per-turn counters are reset lazily by
 * CheckTurn, which compares the stored turn number with Managers.Turn.ThisTurnNumber. Level
 * counters are cleared only by StartOfLevel. SaveData and LoadData write and restore every
 * counter, including the turn number, so a game loaded within the same turn keeps its partial
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;


    public class AchievementTracking
    {
        // Turn-wide trackers for achievements
        int achievementLatestTurn;
        int turnPredictiveBoltCount;
        int turnDefenestrationCount;
        /// <summary>
        /// Maps a wizard's InstanceID to the number of qualifying actions it has taken this turn.
        /// </summary>
        Dictionary<int,int> turnWizardActionCount;
        HashSet<string> turnAbilitiesUsed;
        // level-wide
        int levelSedativeCount;
        Dictionary<int,int> levelRabidCount;

        public AchievementTracking()
        {
            turnWizardActionCount = new Dictionary<int, int>();
            turnAbilitiesUsed = new HashSet<string>();
            levelRabidCount = new Dictionary<int, int>();
            StartOfLevel();
        }

        public void StartOfLevel()
        {
            // -1 never matches a real turn number, so the first per-turn event after a level start
            // runs the reset in CheckTurn.
            achievementLatestTurn = -1;
            turnPredictiveBoltCount = 0;
            turnDefenestrationCount = 0;
            turnWizardActionCount.Clear();
            turnAbilitiesUsed.Clear();
            levelSedativeCount = 0;
            levelRabidCount.Clear();
        }
        void CheckTurn() 
        {
            // Resets happen only when an event arrives on a new turn. For example, with stored
            // turn 4 and current turn 5, the bolt, defenestration, action and ability tallies all
            // drop to zero before the new event is counted.
            if (achievementLatestTurn != Managers.Turn.ThisTurnNumber) {
                achievementLatestTurn = Managers.Turn.ThisTurnNumber;
                turnPredictiveBoltCount = 0;
                turnDefenestrationCount = 0;
                turnWizardActionCount.Clear();
                turnAbilitiesUsed.Clear();
            }
        }

        public void OnAbilityUsed(AbilitySO _ability)
        {
            CheckTurn();
            // Illusions are filtered out after the turn check, so their abilities add to neither
            // tally.
            if (_ability.user as Wizard is Wizard wizard && wizard.illusion) {
                return;
            }
            // A HashSet ignores duplicate names. An interactible's AbilityClassName includes its
            // instance ID, so using two different interactibles counts as two names.
            turnAbilitiesUsed.Add(_ability.AbilityClassName);
            if (turnAbilitiesUsed.Count >= 10) {
                Managers.Steam.SetAchievement("ACH_MULTI_ABILITY");
            }
            // action points only for achievement as they represent tbs action count,
            // avoid counting non-actions
            if (!(_ability is Move) && !(_ability is TakeCover) && !(_ability is UseInteractibleSO)
            && _ability.actionPointCost > 0 ) {
                // Counts are kept per user, so ACH_MULTI_ACTION needs five qualifying actions from
                // one wizard in one turn. The `is` checks also exclude subclasses such as UseIntel
                // and UseObjective.
                int wizardID = _ability.user.InstanceID;
                if (turnWizardActionCount.ContainsKey(wizardID)) {
                    turnWizardActionCount[wizardID] = turnWizardActionCount[wizardID] + 1;
                } else {
                    turnWizardActionCount.Add(wizardID,1);
                }
                if (turnWizardActionCount[wizardID] >= 5) {
                    Managers.Steam.SetAchievement("ACH_MULTI_ACTION");
                }
            }
        }

        public void OnSedativeDamage(string _damageString)
        {
            // Damage arrives as text. For example, messages "3", "4", "3" sum to 10 and unlock
            // ACH_SEDATIVE. A non-numeric string is logged and adds nothing.
            if (int.TryParse(_damageString, out int damage)) {
                levelSedativeCount += damage;
                if (levelSedativeCount >= 10) {
                    Managers.Steam.SetAchievement("ACH_SEDATIVE");
                }
            } else {
                Dev.LogError("Message","SedativeDamage message sent with non-int value:",_damageString);
            }
        }

        public void OnRabidDamage(RabidDamageGoal.RabidDamage _damage)
        {
            // A single dealer must reach 10 on its own; damage from different dealers is not
            // pooled.
            if (!levelRabidCount.ContainsKey(_damage.dealer.InstanceID)) {
                levelRabidCount.Add(_damage.dealer.InstanceID, _damage.damage);
            } else {
                levelRabidCount[_damage.dealer.InstanceID] += _damage.damage;
            }
            if (levelRabidCount[_damage.dealer.InstanceID] >= 10) {
                Managers.Steam.SetAchievement("ACH_RABID");
            }
        }

        public void OnPersonDefenestrated(Person _person) 
        {
            // Only enemies count. The turn check sits inside the branch, so other falls neither
            // count nor reset the tally.
            if (_person.allegiance == Allegiance.Enemies) {
                CheckTurn();
                turnDefenestrationCount++;
                if (turnDefenestrationCount >= 5) {
                    Managers.Steam.SetAchievement("ACH_MULTI_DEFEN");
                }
            }
        }

        public void OnSeerOverwatchKilled(TargetableObject _target)
        {
            CheckTurn();
            turnPredictiveBoltCount++;
            if (turnPredictiveBoltCount >= 3) {
                Managers.Steam.SetAchievement("ACH_MULTI_PREDICTIVE");
            }
        }



        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteComment("Achievement Tracking");
            _writer.WriteData("achTurnCounter",achievementLatestTurn);
            _writer.WriteData("achBoltCount",turnPredictiveBoltCount);
            _writer.WriteData("achDefenCount",turnDefenestrationCount);
            _writer.WriteData("achSedCount", levelSedativeCount);
            // Dictionary entries are packed into GridPosition pairs (key, value) to fit the list
            // format. LoadData reads them back from x and z.
            foreach (string ability in turnAbilitiesUsed) {
                _writer.WriteListData("achAbilityUsed", ability);
            }
            foreach (KeyValuePair<int,int> pair in turnWizardActionCount) {
                _writer.WriteListData("achWizActions",new GridPosition(pair.Key, pair.Value));
            }
            foreach (KeyValuePair<int,int> pair in levelRabidCount) {
                _writer.WriteListData("achRabidCount",new GridPosition(pair.Key, pair.Value));
            }
        }

        public void LoadData(DataBlock _data)
        {
            // A missing turn counter defaults to -1, so the first event after loading resets the
            // per-turn counts.
            achievementLatestTurn = _data.GetIntValueOrDefault("achTurnCounter",-1);
            turnPredictiveBoltCount = _data.GetIntValueOrDefault("achBoltCount",0);
            turnDefenestrationCount = _data.GetIntValueOrDefault("achDefenCount",0);
            levelSedativeCount = _data.GetIntValueOrDefault("achSedCount",0);
            // Each collection is cleared before refilling so that loading over a live tracker
            // doesn't merge old entries.
            turnAbilitiesUsed.Clear();
            if (_data.ContainsKey("achAbilityUsed")) {
                DataList ability = _data.FindList("achAbilityUsed");
                foreach (string use in ability) {
                    turnAbilitiesUsed.Add(use);
                }
            }
            turnWizardActionCount.Clear();
            if (_data.ContainsKey("achWizActions")) {
                DataList wizards = _data.FindList("achWizActions");
                foreach (GridPosition position in wizards.valuesAsGridPosition) {
                    turnWizardActionCount.Add(position.x,position.z);
                }
            }
            levelRabidCount.Clear();
            if (_data.ContainsKey("achRabidCount")) {
                DataList dogs = _data.FindList("achRabidCount");
                foreach (GridPosition position in dogs.valuesAsGridPosition) {
                    levelRabidCount.Add(position.x,position.z);
                }
            }
        }
    }
