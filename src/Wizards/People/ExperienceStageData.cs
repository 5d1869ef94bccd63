using System.Linq;
using System.Collections.Generic;
using Wizards.Stages;
using Wizards.Perks;
using UnityEngine;

namespace Wizards.People {
	public class ExperienceStageData {
		private struct PerkStagePoints {
			public readonly string stageID;
			public readonly int stageCount;

			public PerkStagePoints(string _stageID, int _stageCount) {
				this.stageID = _stageID;
				this.stageCount = _stageCount;
			}
		}

		public struct StageXP {
			public readonly int totalXP;
			public readonly int newXP;

			public static StageXP zero = new StageXP(0, 0);
			
			public StageXP(int _totalXP, int _newXP) {
				this.totalXP = _totalXP;
				this.newXP = _newXP;
			}

			public override string ToString() {
				return newXP + " ("+totalXP+")";
			}
		}

		private ExperienceDataSO dataSO;
		public IEnumerable<string> PerkStages {
			get {
				return perkStageIDs;
			}
		}
		
		private Dictionary<CharacterNames, List<string>> characterPerkData = new Dictionary<CharacterNames, List<string>>();
		private Dictionary<CharacterNames, HashSet<string>> characterRequiredPerkStages = new Dictionary<CharacterNames, HashSet<string>>();
		private Dictionary<CharacterNames, int> totalStages = new Dictionary<CharacterNames, int>();
		private Dictionary<CharacterNames, int> totalPerks = new Dictionary<CharacterNames, int>();
		private List<string> perkStageIDs = new List<string>();

		public ExperienceStageData(ExperienceDataSO _dataSO) {
			this.dataSO = _dataSO;
		}

		/// <summary>
		/// Adds to existing data, so calling it twice counts stages twice.
		/// </summary>
		public void ParseStageList(StageListSO _stageList) {
			var characterList = new HashSet<CharacterNames>();
			foreach (var stage in _stageList.stageOrder) {
				if (stage.Type == StageType.Gameplay) {
					var charNames = stage.GetCharacterUnlocks();
					foreach (var charName in charNames) {
						if (!characterList.Contains(charName)) {
							characterList.Add(charName);
						}
					}
				} else if (stage.Type == StageType.Perks) {
					perkStageIDs.Add(stage.stageID);

					var pointRecipients = stage.GetPerkPointRecipients();
					var stageRecipients = stage.GetRequiredPerkRecipients();
					if (!pointRecipients.Any()) {
						// With no named recipients, every character unlocked by an earlier
						// Character stage gets the point, so stage order in the list matters.
						pointRecipients = characterList;
					}
					foreach (var character in pointRecipients) {
						if (!characterPerkData.ContainsKey(character)) {
							characterPerkData.Add(character, new List<string>());
						}
						if (!totalStages.ContainsKey(character)) {
							totalStages.Add(character, 0);
						}
						characterPerkData[character].Add(stage.stageID);
							
						totalStages[character]++;

						if (stageRecipients.Contains(character)) {
							if (!characterRequiredPerkStages.ContainsKey(character)) {
								characterRequiredPerkStages.Add(character, new HashSet<string>());
							}
							characterRequiredPerkStages[character].Add(stage.stageID);
						}
					}
				}
			}
		}

		public void ParsePerksList(PerkListSO _perkList) {
			foreach (var perk in _perkList.perks.Where(p => PurchasablePerkTools.IsPurchasable(p))) {
				if (!totalPerks.ContainsKey(perk.ApplicableCharacter)) {
					totalPerks.Add(perk.ApplicableCharacter, 0);
				}
				totalPerks[perk.ApplicableCharacter]++;
			}
		}

		/**
		 * The expected amount of experience at a given stage. If a reward is meant to be given, this is the minimum
		 * amount of points expected to be given at that stage;
		 *
		 * Assumes that the player has the given level in denizen exp (i.e. 2 perks and 3 stats for level 5)
		 */
		public StageXP TotalExperienceAtStage(CharacterNames _character, string _stageID) {
			if (!characterPerkData.ContainsKey(_character)) {
				return StageXP.zero;
			}
			var perkConfig = dataSO.GetConfigForCharacter(_character);
			
			//First, what is the last available stage that can give a perk?
			var perkStageToUse = LatestPerkStage(_character, _stageID);

			//Second, how many points do we have?
			var points = 0;
			
			// Sums the per-stage amounts in order until the chosen perk stage is reached.
			for (var index = 0; index < characterPerkData[perkConfig.character].Count; index++) {
				var currPoints = points;
				// Always true inside this loop.
				if (index < characterPerkData[perkConfig.character].Count) {
					points += GetXPUnlockedAtStage(perkConfig.character, index);
				}

				//Third, what does the final section look like? is the "last perk" stage is not the goal stage? 
				//XP _new should be _new relative the the goal stage. If the last stage is the goal stage, XP _new = total - count of previous stage
				if (characterPerkData[perkConfig.character][index] == perkStageToUse) {
					// New XP is counted only when the goal itself grants points to this character;
					// otherwise the total carries over from an earlier perk stage with nothing
					// new.
					if (perkStageToUse == _stageID) {
						return new StageXP(points, points - currPoints);
					} else {
						return new StageXP(points, 0);
					}
				}
			}

			// Reached when the goal comes before any perk stage for this character, or is not in
			// the stage list.
			return StageXP.zero;
		}

		private int GetXPUnlockedAtStage(CharacterNames _character, int _stageIndex) {
			if (!characterPerkData.ContainsKey(_character)) {
				return 0;
			}
			var perkXP = CharacterLevelXP(_character);
			
			var count = characterPerkData[_character].Count;
			var pointsRemaining = count * dataSO.experiencePerStage;
			
			var currPoints = 0;
			var xpUnlocked = 0;
			
			//Starting from the beginning amount, redistribute the XP. Have some baseline amount of XP, then jump up to the _new total when certain perks are unlocked
			for (var index = 0; index <= _stageIndex; index++) {
				// Even split of the XP left over the stages left, rounded down. Example: 3 stages
				// at 100 each gives 100 per stage; after a boost to 150 on the first, the next
				// gets floor(150/2) = 75.
				xpUnlocked = Mathf.FloorToInt(pointsRemaining / (float)count);

				var stageID = characterPerkData[_character][index];
				if (characterRequiredPerkStages.ContainsKey(_character) && characterRequiredPerkStages[_character].Contains(stageID)) {
					//Find the _new minimum XP
					var minXPIndex = 0;
					// Finds the first perk threshold not yet reached by the XP granted before this
					// stage.
					for (; minXPIndex < perkXP.Count && perkXP[minXPIndex] <= currPoints; minXPIndex++) {
					}
					if (minXPIndex < perkXP.Count) {
						// A required stage is raised just enough to reach the next perk threshold;
						// it is never lowered, and later stages share less of the pool to make up
						// for it.
						if (perkXP[minXPIndex] > currPoints + xpUnlocked) {
							xpUnlocked = perkXP[minXPIndex] - currPoints;
						}
					}
				}
				currPoints += xpUnlocked;
				pointsRemaining -= xpUnlocked;
				count--;
			}
			// Only the amount for the stage at _stageIndex is returned, but every earlier stage is
			// replayed because each split depends on what came before.
			return xpUnlocked;
		}

		/// <summary>
		/// Returns the goal if it grants this character points, else the last such stage before the
		/// goal, or null if none precedes it.
		/// </summary>
		private string LatestPerkStage(CharacterNames _character, string _goalStageID) {
			if (characterPerkData[_character].Contains(_goalStageID)) {
				return _goalStageID;
			}
			
			string latestPerkStageExcludingGoal = null;
			foreach (var stageID in perkStageIDs) {
				if (characterPerkData[_character].Contains(stageID)) {
					latestPerkStageExcludingGoal = stageID;
				}

				if (stageID == _goalStageID) {
					return latestPerkStageExcludingGoal;
				}
			}

			return null;
		}

		/**
		 * Generates the experience value of each perk.
		 * Expects levels to be sorted to ensure correct behavior
		 *
		 * Uses the AnimationCurve stored in the config ScriptableObject
		 */
		public List<int> CharacterLevelXP(CharacterNames _character) {
			//If the character has no tracked data (i.e. maxbelt), return early with no values
			if (!totalPerks.ContainsKey(_character) || !totalStages.ContainsKey(_character)) {
				return new List<int>();
			}
			var perkConfig = dataSO.GetConfigForCharacter(_character);
			// Perks left over at the end get no threshold, so the curve spreads the pool over the
			// rest.
			var perkCount = totalPerks[perkConfig.character] - perkConfig.perksRemainingAtEnd;
			var stageCount = totalStages[perkConfig.character];

			var totalXPPool = stageCount * dataSO.experiencePerStage; //Amount available from stages
			
			
			var xpValues = new List<int>();
			for (var index = 1; index <= perkCount; index++) {
				// The last perk has ratio 1, so its threshold is the curve's value at 1 times the
				// full pool. Example: 4 perks, pool 400, curve value 0.5 at 0.5 gives 200 for perk
				// 2.
				var ratio = (float)index / (float)perkCount;
				xpValues.Add(
					Mathf.CeilToInt(perkConfig.xpPerkCurve.Evaluate(ratio) * totalXPPool));
			}

			return xpValues;
		} 
		
		public int TotalPerksUnlockedAtStage(CharacterNames _character, string _stageID) {
			var xp = TotalExperienceAtStage(_character, _stageID);
			var perkCount = 0;
			foreach (var requiredXP in CharacterLevelXP(_character)) {
				if (requiredXP <= xp.totalXP) {
					perkCount++;
				}
			}
			return perkCount;
		}

		public int NewPerksUnlockedAtStage(CharacterNames _character, string _stageID) {
			var xp = TotalExperienceAtStage(_character, _stageID);
			var perkCount = 0;
			foreach (var requiredXP in CharacterLevelXP(_character)) {
				// Counts only thresholds crossed by this stage's new XP, between the previous
				// total and the current one.
				if (requiredXP > xp.totalXP - xp.newXP && requiredXP <= xp.totalXP) {
					perkCount++;
				}
			}
			return perkCount;
		}
	}
}
