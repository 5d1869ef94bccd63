/*
 * A ScriptableObject asset holds the game's stages grouped into acts, and treats them as one flat
 * sequence through `stageOrder` and the integer indexer. ReassignStageIDs walks that sequence and
 * writes each stage a type-prefixed ID, then ValidateStageList logs duplicate IDs and misplaced
 * briefing or debriefing markers. The remaining methods scan the flat sequence by ID, type, level,
 * recipe, dialog file or scene. The progression helpers compare it against a set of completed IDs,
 * so they depend on the IDs having been assigned first. Most lookups are linear scans, and the
 * indexer walks the acts on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.Stages
{
[CreateAssetMenu(menuName = "Management/Stage List")]
public class StageListSO : ScriptableObject
{
	/// <summary>
	/// Enumerated fresh on each use, so it always reflects the current act lists, in act order and
	/// then stage order.
	/// </summary>
	public IEnumerable<LoadableStage> stageOrder => actList.SelectMany(_act => _act.stages);
	/// <summary>
	/// Recomputed on every access by summing the stage counts of all acts.
	/// </summary>
	public int Count
	{
		get
		{
			int count = 0;
			for (int i = 0; i < actList.Count; i++)
			{
				count += actList[i].stages.Count;
			}
			return count;
		}
	}

	/// <summary>
	/// Both are null only when every act is empty.
	/// </summary>
	[CanBeNull] public LoadableStage FirstStage => Count > 0 ? this[0] : null;
	[CanBeNull] public LoadableStage LastStage => Count > 0 ? this[Count - 1] : null;


	[System.Serializable]
	public struct Act
	{
		public List<LoadableStage> stages;
	}


	/// <summary>
	/// Subtracts each act's size until the index falls inside an act. Example: acts of 3 and 2
	/// stages with index 4: 4 &gt;= 3 gives index 1 in act 1, so it returns actList[1].stages[1].
	/// An index at or beyond Count, a negative index, or an empty actList makes the final access
	/// throw.
	/// </summary>
	public LoadableStage this[int _index]
	{
		get
		{
			int i = 0;
			while (i < actList.Count && _index >= actList[i].stages.Count)
			{
				_index -= actList[i].stages.Count;
				i++;
			}
			return actList[i].stages[_index];
		}
	}

	public List<Act> actList;

	/// <summary>
	/// Order matters here: Perks stages take their ID from the most recent Gameplay or Generated
	/// stage before them, and ChapterScreen stages are numbered by position. A Gameplay stage
	/// stores only its normalized name, giving "Perk_name", while a Generated stage stores its full
	/// "Gen_" ID, giving "Perk_Gen_name".
	/// </summary>
	public void ReassignStageIDs()
	{
		string gameplayID = null;
		// Counts ChapterScreen stages from 1, so the second one met gets "ChapterScreen_2".
		int missionUnlockChapter = 1;

		foreach (LoadableStage stage in stageOrder)
		{
			string normalizedName = NormalizeName(stage.StageData);

			if (stage.Type == StageType.Gameplay)
			{
				stage.stageID = "Game_" + normalizedName;
				gameplayID = normalizedName; // remember this ID for when we see a Perks stage following this one
			}
			else if (stage.Type == StageType.Map || stage.Type == StageType.MapCredits)
			{
				if (string.IsNullOrEmpty(normalizedName))
					stage.stageID = "Map_<ERROR>";
				else
					stage.stageID = "Map_" + normalizedName;
			}
			else if (stage.Type == StageType.Dialog)
			{
				if (stage.StageDialogFile == null)
					stage.stageID = "Dlog_<ERROR>";
				else
					stage.stageID = "Dlog_" + NormalizeName(stage.StageDialogFile.name);
			}
			else if (stage.Type == StageType.Perks)
			{
				// Still null until the first Gameplay or Generated stage has been passed.
				if (gameplayID != null)
					stage.stageID = "Perk_" + gameplayID;
				else
				{
					Dev.LogError("StageListSO", "Found Perk stage before any Gameplay stage");
					stage.stageID = "Perk_<ERROR>";
				}
			}
			else if (stage.Type == StageType.PerkUnlock)
			{
				if (stage.PerkUnlock != null)
					stage.stageID = "Unlock_" + stage.PerkUnlock.SaveName;
				else
					stage.stageID = "Unlock_<ERROR>";
			}
			else if (stage.Type == StageType.PerkRatings)
				stage.stageID = "Perk_Rating"; // there is only one PerkRatings stage, so no extra data needed
			else if (stage.Type == StageType.ChapterScreen)
			{
				stage.stageID = "ChapterScreen_" + missionUnlockChapter;
				missionUnlockChapter++;
			}
			else if (stage.Type == StageType.TitleCard)
			{
				if (stage.TitleCardPrefab == null)
					stage.stageID = "Text_<ERROR>";
				else
					stage.stageID = "Text_" + NormalizeName(stage.TitleCardPrefab.name);
			}
			else if (stage.Type == StageType.Generated)
			{
				if (stage.StageRecipe == null)
					stage.stageID = "Gen_<ERROR>";
				else
				{
					stage.stageID = "Gen_" + NormalizeName(stage.StageRecipe.name);
					gameplayID = stage.stageID;
				}
			}
			else if (stage.Type == StageType.Scene)
			{
				if (stage.SceneName == null)
					stage.stageID = "Scene_<ERROR>";
				else
					stage.stageID = GenerateStageNameFromScene(stage.SceneName);
			}
			else if (stage.Type == StageType.MissionUnlock)
			{
				// The word "mission" is removed from the normalized save name in any letter case.
				if (stage.StageMissionUnlock == null)
					stage.stageID = "SdMsn_<ERROR>";
				else
					stage.stageID = "SdMsn_" + Regex.Replace(NormalizeName(stage.StageMissionUnlock.saveName), "mission", "", RegexOptions.IgnoreCase);
			} 
			else if (stage.Type == StageType.ChatUnlock)
			{
				// Only the first chat unlock's save name contributes to the ID.
				if (stage.StageChatUnlock == null || !stage.StageChatUnlock.Any())
					stage.stageID = "Chat_<ERROR>";
				else
					stage.stageID = "Chat_" + Regex.Replace(NormalizeName(stage.StageChatUnlock.FirstOrDefault()?.saveName), "chat", "", RegexOptions.IgnoreCase);
			}
		}

		// Runs after every ID is rewritten, so the duplicate check sees the final IDs.
		ValidateStageList();
	}


	/// <summary>
	/// Returns "&lt;ERROR&gt;" in place of a null or empty result, so IDs built from it always have
	/// a non-empty suffix.
	/// </summary>
	string NormalizeName(string _name)
	{
		_name = Dev.NormalizeStringNoWhitespace(_name, true);
		if (string.IsNullOrEmpty(_name))
			return "<ERROR>";
		
		return _name;
	}

	// Make sure that all stages have a unique ID and that mission briefing markers are placed correctly
	public void ValidateStageList()
	{
		// Duplicates are only logged. Each repeat logs again, so three stages sharing an ID
		// produce two errors.
		HashSet<string> stageIDs = new HashSet<string>();
		foreach (LoadableStage stage in stageOrder)
		{
			if (stageIDs.Contains(stage.stageID))
				Dev.LogError("StageListSO", "Duplicate stage name found:", stage.stageID);
			stageIDs.Add(stage.stageID);
		}


		ValidateMissionBriefStarts();
		ValidateMissionDebriefEnds();
	}

	// Make sure that: the first gameplay stage for each level is preceded by a BriefStart stage, and that
	//	BriefStart stages are only placed before gameplay stages
	private void ValidateMissionBriefStarts()
	{
		// Holds the BriefStart marker seen since the last Gameplay stage. It is cleared at each
		// Gameplay stage, so a marker belongs to the next Gameplay stage only. Generated stages
		// are not checked.
		LoadableStage prevBriefStart = null;
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.MissionBriefStart)
			{
				if (prevBriefStart != null)
					Dev.LogError("StageListSO", "Multiple BriefStart stages before a gameplay stage:", prevBriefStart.stageID, stage.stageID);
				prevBriefStart = stage;
			}

			if (stage.Type == StageType.Gameplay)
			{
				if (prevBriefStart == null)
					Dev.LogError("StageListSO", "No BriefStart stage found before gameplay stage:", stage.stageID);
				prevBriefStart = null;
			}
		}
	}

	// Make sure that: the last gameplay stage for each level is followed by a DebriefEnd stage, and that
	//	DebriefEnd stages are only placed after gameplay stages
	private void ValidateMissionDebriefEnds()
	{
		LoadableStage prevDebriefEnd = null;
		// Walks backwards so the same logic as the briefing check applies, with "after a gameplay
		// stage" becoming "before it" in scan order.
		for (int i = Count - 1; i >= 0; i--)
		{
			LoadableStage stage = this[i];
			
			if (stage.MissionDebriefEnd)
			{
				if (prevDebriefEnd != null)
					Dev.LogError("StageListSO", "Multiple DebriefEnd stages after a gameplay stage:", prevDebriefEnd.stageID, stage.stageID);
				prevDebriefEnd = stage;
			}

			if (stage.Type == StageType.Gameplay)
			{
				if (prevDebriefEnd == null)
					Dev.LogError("StageListSO", "No DebriefEnd stage found after gameplay stage:", stage.stageID);
				prevDebriefEnd = null;
			}
		}
	}

	// Find a stage with its ID
	[CanBeNull]
	public LoadableStage GetStageByID(string _stageID)
	{
		// Returns the first match in flat order, or null if no stage has this ID.
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.stageID == _stageID)
				return stage;
		}
		return null;
	}

	// Find all stages of the given type
	public IEnumerable<LoadableStage> GetStagesByType(StageType _type)
	{
		return stageOrder.Where(_stage => _stage.Type == _type);
	}

	// Find all stages of the given type up to but not including the passed stage
	public IEnumerable<LoadableStage> GetStagesByTypeEndingAt(StageType _type, string _endStageID)
	{
		// The end stage is excluded. If no stage has the end ID, TakeWhile never stops and every
		// stage of the type is returned.
		return stageOrder.TakeWhile(_stage => _stage.stageID != _endStageID)
			.Where(_stage => _stage.Type == _type);
	}


	// Find all stages with any of the given type
	public IEnumerable<LoadableStage> GetStagesByTypes(params StageType[] _types)
	{
		return stageOrder.Where(_stage => _types.Contains(_stage.Type));
	}

	public IEnumerable<LoadableStage> GetActStagesByType(int _act, StageType _type)
	{
		// An out-of-range act index yields an empty sequence instead of throwing.
		if (_act >= 0 && _act < actList.Count)
			return actList[_act].stages.Where(_stage => _stage.Type == _type);
		return Enumerable.Empty<LoadableStage>();
	}



	// Get the first stage not yet completed whose preceding stage was completed. If that's not found, return the first
	//	stage of the given type not yet completed, if any, or else the very first stage (of that type) instead.
	[CanBeNull]
	public LoadableStage GetNextStage(IEnumerable<string> _completedStageIDs, StageType? _stageType = null)
	{
		// If the very last stage was completed, return null
		LoadableStage lastStage = this[Count - 1];
		// The preceding this[Count - 1] throws when the list is empty.
		if (_completedStageIDs.Contains(lastStage.stageID))
			return null;

		// Find the first stage we haven't completed, where the previous stage was completed
		for (int i = Count - 1; i > 0; i--)
		{
			// Scans from the end and stops at index 1, because index 0 has no predecessor, so it
			// returns the latest uncompleted stage whose predecessor is completed. The predecessor
			// may be of any type. Example: stages A,B,C,D with {A,C} completed: D is not completed
			// and C is, so it returns D, even though B also qualifies.
			LoadableStage prevStage = this[i - 1];
			if (_stageType != null && _stageType.Value != this[i].Type)
				continue;
			if (_completedStageIDs.Contains(this[i].stageID))
				continue;
			if (_completedStageIDs.Contains(prevStage.stageID))
				return this[i];
		}

		Dev.Log("StageManager", "No Next Stage Found, returning first stage");
		// Fallback: the first uncompleted stage of the type, else the first stage of that type,
		// which may be null. Without a type filter it returns FirstStage.
		if (_stageType != null)
			return GetStagesByType(_stageType.Value).FirstOrDefault(_stage => !_completedStageIDs.Contains(_stage.stageID))
				?? GetFirstStageOfType(_stageType.Value);
		return FirstStage;
	}

	public LoadableStage GetStageAfter(LoadableStage _stage)
	{
		// Stops at Count-2, so both the final stage and a stage not in the list return null.
		for (int i = 0; i < Count-1; i++)
		{
			if (this[i] == _stage)
				return this[i + 1];
		}

		return null;
	}

	public LoadableStage FindStageByLevel(LevelFile _level)
	{
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type != StageType.Gameplay)
				continue;

			// Parses each Gameplay stage's StageData and matches only on level type and folder.
			LevelFile level = LevelFile.FromSaveDataString(stage.StageData);
			if (level.levelType == _level.levelType && level.folder == _level.folder)
				return stage;
		}

		return null;
	}

	/// <summary>
	/// Returns -1 when the stage is in no act.
	/// </summary>
	public int FindActIndexForStage(LoadableStage _stage)
	{
		for (int i = 0; i < actList.Count; i++)
		{
			foreach (var stage in actList[i].stages)
			{
				if (stage == _stage)
					return i;
			}
		}

		return -1;
	}

	public LoadableStage FindStageByRecipeName(string _recipeName)
	{
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type != StageType.Generated)
				continue;

			if (stage.StageRecipe.name == _recipeName)
				return stage;
		}

		return null;
	}

	public LoadableStage FindStageByDialogFile(StageType _stageType, string _dialogFileName)
	{
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type != _stageType)
				continue;

			if (stage.StageDialogFile.name == _dialogFileName)
				return stage;
		}

		return null;
	}

	// search backwards from a given gameplay stage to find its preceding briefing start stage
	public LoadableStage FindBriefingForGameplayStage(string _stageID)
	{
		// Cleared at each Gameplay stage, so a stage with no marker since the previous Gameplay
		// stage gets null.
		LoadableStage latestBriefing = null;
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.MissionBriefStart)
				latestBriefing = stage;

			if (stage.Type == StageType.Gameplay)
			{
				if (stage.stageID == _stageID)
					return latestBriefing;
				latestBriefing = null;
			}
		}

		Dev.LogError("StageList", "FindBriefingForGameplayStage did not find a briefing start for stage:", _stageID);
		return null;
	}


	// Get first stage of given type
	public LoadableStage GetFirstStageOfType(StageType _stageType)
	{
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type == _stageType)
				return stage;
		}

		return null;
	}

	// Get first stage of given type at or after the given stageID
	public LoadableStage GetStageOfTypeStartingAt(StageType _stageType, string _startStageID)
	{
		// Scanning backwards keeps the nearest stage of the type at or after the current index.
		// Example: [BriefStart B, Dialog, G1, G2] with start B: lastStage becomes G2, then G1, and
		// at B it returns G1. The result is null if no stage of the type follows.
		LoadableStage lastStage = null;
		for (int i = Count - 1; i >= 0; i--)
		{
			LoadableStage stage = this[i];
			if (stage.Type == _stageType)
				lastStage = stage;
			if (stage.stageID == _startStageID)
				return lastStage;
		}

		Dev.LogError("StageList", "GetStageOfTypeStartingAt did not find starting stage ID:", _startStageID);
		return null;
	}

	public LoadableStage GetStageOfTypeEndingAt(StageType _stageType, string _endStageID)
	{
		// The forward mirror of the method above: it returns the last stage of the type at or
		// before the end ID, including the end stage itself.
		LoadableStage lastStage = null;
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type == _stageType)
				lastStage = stage;
			if (stage.stageID == _endStageID)
				return lastStage;
		}

		Dev.LogError("StageList", "GetStageOfTypeEndingAt did not find ending stage ID:", _endStageID);
		return null;
	}

	public List<LoadableStage> GetStagesOfTypeEndingAt(StageType _stageType, string _endStageID)
	{
		// Includes the end stage if it matches the type. An unknown end ID logs an error and gives
		// an empty list.
		List<LoadableStage> stages = new List<LoadableStage>();
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type == _stageType)
				stages.Add(stage);
			if (stage.stageID == _endStageID)
				return stages;
		}

		Dev.LogError("StageList", "GetStageOfTypeEndingAt did not find ending stage ID:", _endStageID);
		return new List<LoadableStage>();
	}

	public LoadableStage FindStageByScene(StageType _stageType, string _sceneName)
	{
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type != _stageType)
				continue;

			// Exact, case-sensitive string comparison.
			if (stage.SceneName == _sceneName)
				return stage;
		}

		return null;
	}


	// Find the index of the MissionBriefStart stage whose following gameplay stage is the given stage
	public int FindMissionStartStageIndex(string _findStageID)
	{
		// The index counts every stage in flat order. Each BriefStart triggers a full backward
		// scan, so the cost grows with the square of the stage count.
		int index = 0;
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.MissionBriefStart && GetStageOfTypeStartingAt(StageType.Gameplay, stage.stageID).stageID == _findStageID)
				return index;
			index++;
		}

		return -1;
	}

	public int FindGameplayStageIndex(LoadableStage _findStage)
	{
		// Counts Gameplay and Generated stages up to and including the found stage. Example:
		// [Dialog, Gameplay, Perks, Generated]: Perks gives 1 and Generated gives 2.
		int runningIndex = 0;
		foreach (LoadableStage stage in stageOrder)
		{
			if (stage.Type == StageType.Gameplay || stage.Type == StageType.Generated)
				runningIndex++;
			if (stage == _findStage)
				return runningIndex;
		}

		return -1;
	}

	private string GenerateStageNameFromScene(string _sceneName)
	{
		Dev.Log("StageCase", "name was", _sceneName);

		// Replacements are exact-case and run in this order. "dialogue" goes before "dialog" so no
		// "ue" is left behind. Example: "Dialogue-Intro scene" loses "scene", then "Dialogue",
		// then "-", becoming "Intro " and then "Intro_" before normalization. Unlike the other
		// stage types, the result carries no type prefix.
		_sceneName = _sceneName.Replace("dialogue", "");
		_sceneName = _sceneName.Replace("dialog", "");
		_sceneName = _sceneName.Replace("scene", "");

		_sceneName = _sceneName.Replace("Dialogue", "");
		_sceneName = _sceneName.Replace("Dialog", "");
		_sceneName = _sceneName.Replace("Scene", "");

		_sceneName = _sceneName.Replace("-", "");
		_sceneName = _sceneName.Replace(" ", "_");

		_sceneName = NormalizeName(_sceneName);

		Dev.Log("StageCase", "now", _sceneName);

		return _sceneName;
	}
}
}
