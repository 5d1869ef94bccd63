/*
 * Tallies statistics for one level: counters fed by message-bus events and direct calls, plus two
 * unscaled timers. The constructor subscribes four handlers, and Dispose removes the same four;
 * the finalizer also calls Dispose. Reset starts a new attempt, while Clear also zeroes the
 * whole-level time and the restart count. GetEventData builds an analytics payload, and SaveData
 * and LoadData persist three of the counters.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Analytics
{
	public class LevelStats : ISaveableComponent, IDisposable
	{
		public int rewindCount { get; private set; }
		public int failureCount { get; private set; }
		public int wizardsDownCount { get; private set; }
		public int enemiesDown { get; private set; }
		public int enemiesDefenestrated { get; private set; }
		public int damageTaken { get; private set; }

		public float totalLevelTime { get; private set; }
		public float levelTime { get; private set; }

		public int restartCount { get; private set; }
		/// <summary>
		/// Shows minutes and seconds only, so 75 seconds gives "1:15". The hours component is not
		/// shown, so 3675 seconds also gives "1:15".
		/// </summary>
		public string LevelTimeString { get { return TimeSpan.FromSeconds(levelTime).ToString(@"m\:ss"); } }

		public LevelStats()
		{
			Clear();

			Managers.Message.StartListening("LevelFailed", OnLevelFailed);
			Managers.Message.StartListening("Rewind", OnRewind);
			Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
			Managers.Message.StartListening<Person>("PersonKilled", OnPersonDown);
		}

		public void Dispose()
		{
			Managers.Message.StopListening("LevelFailed", OnLevelFailed);
			Managers.Message.StopListening("Rewind", OnRewind);
			Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
			Managers.Message.StopListening<Person>("PersonKilled", OnPersonDown);
		}

		~LevelStats()
		{
			Dispose();
		}

		public void UpdateTime()
		{
			// Unscaled time keeps counting even when Time.timeScale is changed, including when it
			// is zero. Both timers advance together, but only levelTime is zeroed by Reset.
			totalLevelTime += Time.unscaledDeltaTime;
			levelTime += Time.unscaledDeltaTime;
		}

		/// <summary>
		/// Keeps totalLevelTime and restartCount, which only Clear resets.
		/// </summary>
		public void Reset()
		{
			rewindCount = 0;
			failureCount = 0;
			damageTaken = 0;
			levelTime = 0;
			wizardsDownCount = 0;
			enemiesDown = 0;
			enemiesDefenestrated = 0;
		}

		public void Clear()
		{
			Reset();

			totalLevelTime = 0;
			restartCount = 0;
		}

		public void OnRewind()
		{
			++rewindCount;
		}

		public void OnRestart()
		{
			++restartCount;
		}

		public void OnWizardDamage(int _damage)
		{
			// Zero or negative amounts are ignored, so the total never decreases.
			if (_damage > 0)
				damageTaken += _damage;
		}

		public void OnLevelFailed()
		{
			++failureCount;
		}

		public void OnPersonDefenestrated(Person _person)
		{
			if (_person is Enemy)
				++enemiesDefenestrated;
		}

		public void OnPersonDown(Person _person)
		{
			if (_person is Enemy)
				++enemiesDown;
		}

		public void FindWizardsDown()
		{
			// Recounted from the current wizard list rather than tracked through events, so it
			// reflects who is down at the moment of the call.
			wizardsDownCount = Lists.Wizards.Where(_wizard => !_wizard.Alive()).Count();
		}

		public Dictionary<string, System.Object> GetEventData()
		{
			// Refreshes wizardsDownCount first so the payload is current. "time" uses
			// totalLevelTime, which spans restarts.
			FindWizardsDown();
			
			return new Dictionary<string, System.Object>()
			{
				{ "time", totalLevelTime },
				{ "turns", Managers.Turn.turnsCompleted },
				{ "rewinds", rewindCount },
				{ "wizards_down",  wizardsDownCount },
				{ "restarts", restartCount },
				{ "damage", damageTaken },
			};
		}

		public void SaveData(IDataBlockRecorder _writer)
		{
			_writer.WriteComment("Level Stats");
			_writer.WriteData("EnemiesDown", enemiesDown);
			_writer.WriteData("EnemiesDefenestrated", enemiesDefenestrated);
			_writer.WriteData("DamageTaken", damageTaken);
		}

		public void LoadData(DataBlock _data)
		{
			// Only the three counters written by SaveData are restored here. All other fields keep
			// their current values.
			enemiesDown = _data.GetIntValueOrDefault("EnemiesDown");
			enemiesDefenestrated = _data.GetIntValueOrDefault("EnemiesDefenestrated");
			damageTaken = _data.GetIntValueOrDefault("DamageTaken");
		}

		public void FinishLoadingData()
		{
		}
	}
}
