/*
 * Tallies, per ability class name, how many times each ability was used and on how many turns it
 * was available, leaving out move, cover and context abilities. Availability is first gathered
 * into a set during a turn. It is added to the counts only when UpdateTurn sees
 * Managers.Turn.turnsCompleted move past the last recorded turn, so checking the same ability
 * several times in one turn counts it once. The pending set is saved and restored along with the
 * counts, so an unfinished turn survives a reload.
 */
using System;
using System.Collections.Generic;
using Wizards.SaveSystem;

namespace Wizards.Analytics
{
	public class AbilityStats : ISaveableComponent
	{
		/// <summary>
		/// Immutable pair of counters. IncrementUses, IncrementAvailableTurns and + all return new
		/// values, so callers must write the result back into the dictionary.
		/// </summary>
		public struct AbilityData
		{
			public readonly int uses;
			public readonly int turnsAvailable;

			public AbilityData IncrementUses() => new AbilityData(uses + 1, turnsAvailable);
			public AbilityData IncrementAvailableTurns() => new AbilityData(uses, turnsAvailable + 1);

			public override string ToString() => $"(u:{uses},a:{turnsAvailable})";

			public static AbilityData operator +(AbilityData a, AbilityData b) => new AbilityData(a.uses + b.uses, a.turnsAvailable + b.turnsAvailable);

			public AbilityData(int _uses, int _turnsAvailable)
			{
				uses = _uses;
				turnsAvailable = _turnsAvailable;
			}
		}

		public Dictionary<string, AbilityData> useCounts { get; private set; }

		private int currentTurn;
		private HashSet<string> availableAbilities;

		public AbilityStats()
		{
			useCounts = new Dictionary<string, AbilityData>();
			availableAbilities = new HashSet<string>();
			Reset();
		}

		private bool DiscardAbility(AbilitySO _ability)
			=> _ability is Move || _ability is TakeCover || _ability is LeaveCover || _ability.isContextAbility;

		/// <summary>
		/// UpdateTurn runs before the discard check, so even a discarded ability such as Move
		/// closes out the previous turn's availability. The entry is created at (0,0) on first use
		/// and then bumped, so one use reads (u:1,a:0) until availability is recorded.
		/// </summary>
		public void Increment(AbilitySO _ability)
		{
			UpdateTurn();
			if (DiscardAbility(_ability)) { return; }
			var key = _ability.AbilityClassName;
			if (!useCounts.ContainsKey(key)) { useCounts.Add(key, new AbilityData(0, 0)); }
			useCounts[key] = useCounts[key].IncrementUses();
		}

		public void AdjustAbilityTurnCounts(People.Person _person)
		{
			UpdateTurn();
			foreach (var ability in _person.abilityInstanceList)
			{
				if (!DiscardAbility(ability) && ability.IsAvailable())
				{
					availableAbilities.Add(ability.AbilityClassName);
				}
			}
		}

		/// <summary>
		/// currentTurn starts at -1 after Reset, so the first call with turnsCompleted at 0 or more
		/// flushes the pending set, which is empty on a fresh start.
		/// </summary>
		private void UpdateTurn()
		{
			if (Managers.Turn.turnsCompleted > currentTurn)
			{
				RecordAvailableAbilities();
				currentTurn = Managers.Turn.turnsCompleted;
			}
		}

		private void RecordAvailableAbilities()
		{
			foreach (var key in availableAbilities)
			{
				if (!useCounts.ContainsKey(key)) { useCounts.Add(key, new AbilityData(0, 0)); }
				useCounts[key] = useCounts[key].IncrementAvailableTurns();
			}

			availableAbilities.Clear();
		}

		public void Reset()
		{
			useCounts.Clear();
			availableAbilities.Clear();
			currentTurn = -1;
		}

		/// <summary>
		/// Adds the turn still in progress, which UpdateTurn has not closed yet, so its
		/// availability is not lost when stats are read.
		/// </summary>
		public void FinalizeStats()
		{
			RecordAvailableAbilities();
		}

		public void SaveData(IDataBlockRecorder _writer)
		{
			_writer.WriteComment("Ability Stats");
			foreach (var entry in useCounts)
			{
				_writer.WriteData(entry.Key + "StatUses", entry.Value.uses);
				_writer.WriteData(entry.Key + "StatTurns", entry.Value.turnsAvailable);
			}
			// Abilities gathered in the unfinished turn are written as the list "Available" so
			// LoadData can put them back into the pending set.
			foreach (var x in availableAbilities) { _writer.WriteListData("Available", x); }
		}

		public void LoadData(DataBlock _data)
		{
			Reset();
			foreach (var pair in _data.DataPairs)
			{
				// Only keys ending in StatUses create entries. The matching StatTurns value is
				// looked up under the stripped name and defaults to 0 when absent.
				if (pair.key.EndsWith("StatUses"))
				{
					var key = pair.key.Substring(0, pair.key.Length - "StatUses".Length);
					var uses = pair.valueAsInt;
					var turns = _data.GetIntValueOrDefault(key + "StatTurns", 0);
					useCounts.Add(key, new AbilityData(uses, turns));
				}
			}

			if (_data.ContainsKey("Available"))
			{
				var availableThisTurn = _data.FindList("Available");
				availableAbilities.UnionWith((IEnumerable<string>)availableThisTurn);
			}
		}

		public void FinishLoadingData() { }
	}
}
