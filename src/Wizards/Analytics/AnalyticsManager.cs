/*
 * Sends custom analytics events through Unity Services, gated by a compile-time switch and the
 * player's stored consent. Start begins service initialization without waiting for it, and Update
 * polls until the service is initialized, then starts or stops data collection to match the
 * consent status. Each public event method checks a CanSend gate, builds a field dictionary and
 * passes it to SendMetric, which adds a dev_mode field, reports it and shows the analytics label.
 * Data is flushed on quit, on focus loss and after perk ratings. Consent is persisted through
 * SaveData and LoadData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.Perks;
using Wizards.Stages;
using Wizards.UI;
using Unity.Services.Core;
using Unity.Services.Analytics;
using Wizards.Music;
using Wizards.SaveSystem;

namespace Wizards.Analytics
{
	public class AnalyticsManager : SaveOptionsBehaviour, ISaveableComponent
	{
		public static readonly bool analyticsEnabledInBuild = true;

		public enum DataCollectionStatus { none, enabled, disabled }
		public enum LevelMetricType { complete, quit, skip }

		public override string SaveName => "AnalyticsManager";
		public override bool LocalOptions => false;
		public DataCollectionStatus dataCollectionStatus { get; private set; }
		public bool DataCollectionEnabled => dataCollectionStatus == DataCollectionStatus.enabled;

		/// <summary>
		/// The build switch overrides the argument, so when analytics is off in the build the
		/// status always becomes disabled.
		/// </summary>
		public void EnableDataCollection(bool _enable)
			  => dataCollectionStatus = (analyticsEnabledInBuild && _enable) ? DataCollectionStatus.enabled : DataCollectionStatus.disabled;

		/// <summary>
		/// Developer mode lets metrics through even when collection has not been started.
		/// </summary>
		public bool CanSendMetric
			=> analyticsEnabledInBuild && (sendingData || Managers.Debug.DeveloperMode());

		/// <summary>
		/// Official levels and generated levels use separate gates, and LevelEvent tries the
		/// official one first.
		/// </summary>
		public bool CanSendLevelMetric
			=> Managers.Level.currentFile != LevelFile.none && Managers.Level.currentFile.IsOfficial() && CanSendMetric;

		public bool CanSendRecipeMetric
			=> Managers.Level.currentFile != LevelFile.none && Managers.Level.currentFile.IsGenerated() && CanSendMetric;

		public bool CanSendDialogMetric
			=> CanSendMetric && GetDialogMetricName() != null;

		public bool CanSendMapMetric
			=> CanSendMetric && GetMapMetricName() != null;

		public bool CanSendMusicMetric
			=> CanSendMetric && GetMusicMetricName() != null;

		private readonly IReadOnlyList<string> dialogRatings
			= new List<string> { "like", "dislike", "neutral", "funny", "confused", "long" };

		private readonly IReadOnlyList<string> levelRatingProblems
			= new List<string> { "hard", "easy", "grindy", "long", "exhausting", "restrictive", "confused", "other" };

		public AbilityEncoder abilityEncoder;
		public GoalEncoder goalEncoder;
		public PerksEncoder perksEncoder;

		private bool sendingData;
		private Coroutine sendOptionsRoutine;

		protected override void Awake()
		{
			base.Awake();
			sendingData = false;

		}
		private void Start()
		{
			if (analyticsEnabledInBuild)
			{
				Dev.Log("Analytics", "Unity Services Initialization Started");
				UnityServices.InitializeAsync();
			}
			else
			{
				dataCollectionStatus = DataCollectionStatus.disabled;
			}
		}

		private void Update()
		{
			// Only acts when collection state and consent disagree, so once they match this check
			// costs nothing each frame.
			if (analyticsEnabledInBuild && Managers.Options != null
				&& sendingData != DataCollectionEnabled
				&& UnityServices.State == ServicesInitializationState.Initialized)
			{
				// though the analytics service is initialized by this point, it has to be started manually
				// since the normal time for doing so would be the first app start
				var menuMode = MenuHelper.GetMode();
				// The privacy first-launch menu is skipped so no collection starts before the
				// player has answered the privacy prompt there.
				if (menuMode != MenuMode.privacyFirstLaunch) { CollectData(DataCollectionEnabled); }
			}
		}

		private void CollectData(bool _enabled)
		{
			if (_enabled != sendingData)
			{
				if (_enabled && analyticsEnabledInBuild)
				{
					AnalyticsService.Instance.StartDataCollection();
					sendingData = true;
					Dev.Log("Analytics", "Data Collection Started");
				}
				else
				{
					AnalyticsService.Instance.StopDataCollection();
					sendingData = false;
					Dev.Log("Analytics", "Data Collection Stopped");
				}
			}
		}

		private void OnApplicationQuit()
		{
			FlushData();
		}
		private void OnApplicationFocus(bool _focus)
		{
			if (!_focus) { FlushData(); }
		}

		/// <summary>
		/// The exception handler covers a flush attempted before Unity Services finished
		/// initializing.
		/// </summary>
		public void FlushData()
		{
			if (analyticsEnabledInBuild && sendingData)
			{
				try { AnalyticsService.Instance.Flush(); }
				catch (ServicesInitializationException)
				{
					Dev.LogWarning("Analytics", "Tried to flush analytics before initializing, ignoring");
				}
			}
		}

		/// <summary>
		/// The checks run in priority order: a dialog stage gives its stageID, an open meta-menu
		/// chat gives Chat_ plus the normalized chat name, and dialogue on an official level gives
		/// Breach_ plus the level's MetricName. Null means no dialog metric, which makes
		/// CanSendDialogMetric false.
		/// </summary>
		public string GetDialogMetricName()
		{
			if (Managers.Stage.currentStage != null && Managers.Stage.currentStage.Type == StageType.Dialog)
			{
				return Managers.Stage.currentStage.stageID;
			}
			else if (Managers.MetaMenu != null && Managers.MetaMenu.currentChatName != null)
			{
				return $"Chat_{Dev.NormalizeStringNoWhitespace(Managers.MetaMenu.currentChatName)}";
			}
			else if (Mode.Dialogue() && Managers.Level.currentFile != LevelFile.none && Managers.Level.currentFile.IsOfficial())
			{
				return $"Breach_{Managers.Level.currentFile.MetricName}";
			}
			return null;
		}

		public string GetMapMetricName()
		{
			if (Managers.Stage.currentStage != null
				&& Managers.Stage.currentStage.Type == StageType.Map
				&& Managers.Map != null)
			{
				var metricName = Managers.Stage.currentStage.stageID;
				// Strips the four-character prefix, so a stage ID of Map_Forest yields Forest. Any
				// other ID is logged and returns null, which blocks the map metric.
				if (metricName.StartsWith("Map_"))
				{
					return metricName.Substring(4);
				}
				else
				{
					Dev.LogError("Analytics", "Invalid stage ID for GetMapMetricName:", metricName);
					return null;
				}
			}
			return null;
		}

		public string GetMusicMetricName()
		{
			// Returns null when the music volume is zero, so tracks the player could not hear are
			// never rated.
			if (Managers.Level.currentFile != LevelFile.none
				&& Managers.Level.currentFile.IsOfficial()
				&& Managers.Level.musicTrackName != MusicTrackName.None
				&& Managers.Sound.GetVolume(SoundType.Music) > 0f)
			{
				return Dev.NormalizeStringNoWhitespace(Managers.Level.musicTrackName.ToString());
			}
			return null;
		}

		public string GetRecipeMetricName(LevelFile _file)
		{
			// Generated levels are named after the recipe recorded in their level header. A header
			// with no recipe name gives null, and callers then skip the event.
			var header = Managers.Save.ReadLevelHeader(_file.FullName);
			if (string.IsNullOrEmpty(header.recipeName))
			{
				Dev.LogWarning("Analytics", "Cannot send metrics for generated level, LevelHeader has no template");
				return null;
			}
			else { return MissionRecipe.GetMetricName(header.recipeName); }
		}

		private Dictionary<string, object> GetOptionsData() => new Dictionary<string, object>
		{
			{ "opt_click_mode", (int) Managers.Input.GetClickMode() },
			{ "opt_text_speed", Managers.DialogSpeed.SelectedSpeed },
			{ "opt_text_auto_advance", Managers.DialogSpeed.AutoAdvance },
			{ "opt_quality", QualitySettings.GetQualityLevel() },
			{ "opt_screenshake", Managers.Camera.enableScreenshake },
			{ "opt_difficulty", Managers.Options.difficultyMode.ToString() },
		};

		public void LevelCompleteEvent()
		{
			LevelEvent(LevelMetricType.complete);
		}

		public void LevelQuitEvent()
		{
			LevelEvent(LevelMetricType.quit);
		}

		public void LevelSkipEvent()
		{
			LevelEvent(LevelMetricType.skip);
		}

		/// <summary>
		/// Complete, quit and skip all end in the same level_complete event, told apart by the
		/// level_complete_type field.
		/// </summary>
		private void LevelEvent(LevelMetricType _type)
		{
			if (CanSendLevelMetric)
			{
				SendLevelMetric(Managers.Level.currentFile.MetricName, false, _type);
			}
			else if (CanSendRecipeMetric)
			{
				var levelName = GetRecipeMetricName(Managers.Level.currentFile);
				if (levelName != null)
				{
					SendLevelMetric(levelName, true, _type);
				}
			}
		}

		public void MapCompleteEvent()
		{
			if (CanSendMapMetric)
			{
				var data = new Dictionary<string, object>();
				data.Add("map_name", GetMapMetricName());
				data.Add("unread", Managers.Map.UnreadItemCount);
				data.Add("read", Managers.Map.ReadItemCount);
				data.Add("new_read", Managers.Map.NewReadItemCount);
				data.Add("time", Managers.Map.timeInMap);
				data.Add("hint_count", Managers.Map.hintCount);
				data.Add("disconnects", Managers.Map.disconnectCount);
				SendMetric("map_complete", data);
			}
		}

		public void PerksEvent(IEnumerable<CharacterPerk> _newPerks)
		{
			if (CanSendMetric && Managers.Stage.currentStage != null)
			{
				var newPerkList = perksEncoder.EncodePerkList(_newPerks);
				// The new perks are encoded both alone and together with the already available
				// perks, and the combined list is decoded back into the log for checking.
				var allAvailablePerks = perksEncoder.EncodePerkList(_newPerks.Concat(Managers.Perks.AvailablePerks));
				var perkState = perksEncoder.EncodePerkState();
				var data = new Dictionary<string, object>();
				data.Add("new_perks", newPerkList);
				data.Add("available_perk", allAvailablePerks);
				data.Add("all_perks", perkState);
				data.Add("stage_id", Managers.Stage.currentStage.stageID);
				data.Add("difficulty", Managers.Options.difficultyMode.ToString());
				Dev.Log("Analytics", "Decoded Available Perks List:", perksEncoder.DecodePerkData(allAvailablePerks));
				SendMetric("perks", data);
			}
		}

		public void PerkRatingsEvent(
			IEnumerable<CharacterPerk> _goodPerks, IEnumerable<CharacterPerk> _greatPerks, IEnumerable<CharacterPerk> _badPerks,
			IEnumerable<string> _goodAbilities, IEnumerable<string> _greatAbilities, IEnumerable<string> _badAbilities)
		{
			if (CanSendMetric)
			{
				var goodPerks = perksEncoder.EncodePerkList(_goodPerks);
				var greatPerks = perksEncoder.EncodePerkList(_greatPerks);
				var badPerks = perksEncoder.EncodePerkList(_badPerks);
				var goodAbilities = abilityEncoder.EncodeAbilityList(_goodAbilities);
				var greatAbilities = abilityEncoder.EncodeAbilityList(_greatAbilities);
				var badAbilities = abilityEncoder.EncodeAbilityList(_badAbilities);

				var data = new Dictionary<string, object>();
				data.Add("good_perks", goodPerks);
				data.Add("great_perks", greatPerks);
				data.Add("bad_perks", badPerks);
				data.Add("good_abilities", goodAbilities);
				data.Add("great_abilities", greatAbilities);
				data.Add("bad_abilities", badAbilities);
				data.Add("difficulty", Managers.Options.difficultyMode.ToString());
				SendMetric("perk_rating", data);
				// Flushed at once so the rating is not held in the service's buffer.
				FlushData();
			}
		}

		public void ExceptionEvent(string _name, string _location)
		{
			if (CanSendMetric)
			{
				var data = new Dictionary<string, object>();
				data.Add("exception_name", _name);
				data.Add("exception_location", _location);
				SendMetric("exception", data);
			}
		}

		/// <summary>
		/// Restarting the coroutine on each call means only the last call in a burst sends, five
		/// real-time seconds after it, unaffected by Time.timeScale.
		/// </summary>
		public void OptionsEvent()
		{
			// wait a little bit to make sure we only do this when the player has "settled" on specific options.
			if (sendOptionsRoutine != null) { StopCoroutine(sendOptionsRoutine); }
			sendOptionsRoutine = StartCoroutine(SendOptionsDelayRoutine());
		}

		private IEnumerator SendOptionsDelayRoutine()
		{
			// CanSendMetric is checked when the routine starts, not after the wait.
			if (CanSendMetric)
			{
				yield return new WaitForSecondsRealtime(5f);
				SendMetric("options", GetOptionsData());
			}

			// Cleared so OptionsEvent does not try to stop a routine that has already finished.
			sendOptionsRoutine = null;
		}

		public void CampaignCompleteEvent(bool _postCampaign = false)
		{
			if (CanSendMetric)
			{
				var data = new Dictionary<string, object>();
				data.Add("total_campaign_time", Managers.TotalTime.TotalCampaignTime);
				data.Add("total_level_time", Managers.TotalTime.totalLevelTime);
				data.Add("post_campaign", _postCampaign);
				data.Add("difficulty", Managers.Options.difficultyMode.ToString());
				SendMetric("campaign_complete", data);
			}
		}

		public void LevelRatingEvent(int _rating, HashSet<string> _problems = null)
		{
			if (CanSendLevelMetric)
			{
				SendLevelRatingMetric(Managers.Level.currentFile.MetricName, false, _rating, _problems);
			}
			else if (CanSendRecipeMetric)
			{
				var levelName = GetRecipeMetricName(Managers.Level.currentFile);
				if (levelName != null)
				{
					SendLevelRatingMetric(levelName, true, _rating, _problems);
				}
			}
		}

		public void MusicRatingEvent(int rating)
		{
			if (CanSendMusicMetric)
			{
				SendMusicRatingMetric(GetMusicMetricName(), Managers.Level.currentFile.MetricName, rating);
			}
		}

		public void DialogFeedbackEvent(HashSet<string> _ratings = null)
		{
			if (CanSendDialogMetric)
			{
				if (_ratings != null)
				{
					foreach (var rating in _ratings)
					{
						// Unknown ratings are only logged. The fields below are built from the
						// fixed list, so an unknown value is dropped from the event.
						if (!dialogRatings.Contains(rating))
						{
							Dev.LogError("AnalyticsManager", "Unexpected dialog rating:", rating);
						}
					}
				}

				var fields = new Dictionary<string, object>();
				fields.Add("dialog_name", GetDialogMetricName());
				// Every known rating is sent as a boolean. For example, the set {funny} gives
				// rating_funny true and the other five false, so the event always has the same
				// fields.
				foreach (var rating in dialogRatings)
				{
					var fieldName = "rating_" + rating;
					if (_ratings != null && _ratings.Contains(rating))
					{
						fields.Add(fieldName, true);
					}
					else
					{
						fields.Add(fieldName, false);
					}
				}
				SendMetric("dialog_rating_v2", fields);
			}
		}

		private void SendMetric(string eventName, Dictionary<string, object> _customFields)
		{
			// Passed by ref so that a null dictionary is replaced by a new one before dev_mode is
			// added. The else branch below therefore cannot be reached through this path.
			AddAdditionalData(ref _customFields);
			try
			{
				if (_customFields != null)
				{
					Dev.Log("Analytics", "Sending Event:", eventName, "with fields:", _customFields);
					AnalyticsService.Instance.CustomData(eventName, _customFields);
				}
				else { AnalyticsService.Instance.CustomData(eventName); }
			}
			catch (ServicesInitializationException)
			{
				Dev.LogWarning("Analytics", "Tried to send metric while Unity Services uninitialized, ignoring");
			}
			// The label is shown even when sending hit the uninitialized-services case.
			Managers.UI.ShowAnalyticsLabel();
		}

		private void SendLevelMetric(string _levelName, bool _isRecipe, LevelMetricType _type)
		{
			Dictionary<string, object> fields = null;

			// The level stats dictionary is extended in place. Add throws on a repeated key, so it
			// must not already hold any of the keys added here.
			fields = Managers.Level.stats.GetEventData();
			fields.Add("level_name", _levelName);
			fields.Add("is_recipe", _isRecipe);
			fields.Add("level_complete_type", _type.ToString());
			fields.Add("difficulty", Managers.Options.difficultyMode.ToString());
			var abilities = abilityEncoder.EncodeAbilityStats();
			// Empty ability or goal encodings are left out instead of being sent as empty fields.
			if (!string.IsNullOrEmpty(abilities))
			{
				fields.Add("ability_data", abilities);
			}

			var goals = goalEncoder.EncodeGoalState();
			if (!string.IsNullOrEmpty(goals))
			{
				fields.Add("goal_data", goals);
			}

			SendMetric("level_complete", fields);
		}

		public void SendLevelRatingMetric(string _levelName, bool _isRecipe, int _rating, HashSet<string> _problems = null)
		{
			if (_problems != null)
			{
				foreach (var problem in _problems)
				{
					if (!levelRatingProblems.Contains(problem))
					{
						Dev.LogError("AnalyticsManager", "Unexpected level rating problem:", problem);
					}
				}
			}

			var fields = new Dictionary<string, object>();
			fields.Add("level_name", _levelName);
			fields.Add("is_recipe", _isRecipe);
			fields.Add("rating", _rating);
			fields.Add("difficulty", Managers.Options.difficultyMode.ToString());
			// This works like the dialog ratings: each of the eight known problems becomes a
			// rating_ boolean, and unknown entries are logged and dropped.
			foreach (var problem in levelRatingProblems)
			{
				var fieldName = "rating_" + problem;
				if (_problems != null && _problems.Contains(problem))
				{
					fields.Add(fieldName, true);
				}
				else
				{
					fields.Add(fieldName, false);
				}
			}
			SendMetric("level_rating_v2", fields);
		}

		public void SendMusicRatingMetric(string _trackName, string _levelName, int _rating)
		{
			var fields = new Dictionary<string, object>();
			fields.Add("track_name", _trackName);
			fields.Add("level_name", _levelName);
			fields.Add("rating", _rating);
			SendMetric("music_rating", fields);
		}

		/// <summary>
		/// Add throws if dev_mode is already present, so callers' dictionaries must not contain
		/// that key.
		/// </summary>
		private void AddAdditionalData(ref Dictionary<string, object> _fields)
		{
			if (_fields == null) { _fields = new Dictionary<string, object>(); }
			_fields.Add("dev_mode", Managers.Debug.DeveloperMode());
		}

		/// <summary>
		/// Consent is stored only when analytics is on in the build. Otherwise LoadData forces the
		/// status to disabled.
		/// </summary>
		public void SaveData(IDataBlockRecorder _writer)
		{
			if (analyticsEnabledInBuild)
			{
				_writer.WriteData("dataCollectionStatus", dataCollectionStatus);
			}
		}

		public void LoadData(DataBlock _data)
		{
			if (analyticsEnabledInBuild)
			{
				// Defaults to none when nothing was saved, which is different from an explicit
				// disabled.
				dataCollectionStatus = _data.GetEnumValueOrDefault("dataCollectionStatus", DataCollectionStatus.none);
			}
			else
			{
				dataCollectionStatus = DataCollectionStatus.disabled;
			}
		}

		public void FinishLoadingData() { }

	}
}
