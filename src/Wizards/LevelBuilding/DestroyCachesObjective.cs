using System;
using UnityEngine;
using Ink.Runtime;
using Wizards.Interactive;
using Wizards.People;
using System.Linq;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for destroying weapon caches in a certain amount of turns
	/// </summary>
	public class DestroyCachesObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// DestroyCachesObjective constructor
		/// </summary>
		public DestroyCachesObjective() : base()
		{
			// Defaults for a freshly placed objective; LoadData falls back to 1 for each field
			// instead, so a level saved without these keys loads with 1 turn and 1 cache.
			this.maxTurns = 4;
			this.totalCachesToDestroy = 3;
		}
		#endregion Constructors

		#region Fields
		int maxTurns;
		int totalCachesToDestroy;
		#endregion Fields

		#region Properties
		override public string Name
		{
			get
			{
				// Once the target is met the name reverts to the full goal text, since the
				// remaining count would read zero.
				if (this.CachesRemaining < 1)
				{
					return (string.Format("Destroy {0} by the end of turn {1}", Dev.CountStringPluralised(this.totalCachesToDestroy, "weapon cache"), this.maxTurns));
				}
				else
				{
					// TurnsRemaining is floored at zero, so this branch also covers turns already
					// used up.
					if (this.TurnsRemaining <= 1)
					{
						return string.Format("Destroy at least {0} by the end of this turn", Dev.CountStringPluralised(this.CachesRemaining, "more weapon cache"));
					}
					else
					{
						// With 3 caches required, 1 destroyed, maxTurns 4 and surviveTurnCount 2,
						// this reads "2 more weapon caches" in "2 turns".
						return string.Format("Destroy at least {0} in the next {1}", Dev.CountStringPluralised(this.CachesRemaining, "more weapon cache"), Dev.CountStringPluralised(this.TurnsRemaining, "turn"));
					}
				}
			}
		}

		override public string Description
		{
			get
			{
				if (this.CachesRemaining < 1)
				{
					// Shows the running total from the turn manager, which can exceed
					// totalCachesToDestroy.
					return string.Format("You've destroyed {0}", Managers.Turn.cachesDestroyed);
				}
				return "";
			}
		}

		/// <summary>
		/// Both counts are clamped at zero, so they never go negative.
		/// </summary>
		int TurnsRemaining => Mathf.Max(0, this.maxTurns - Managers.Turn.surviveTurnCount);
		int CachesRemaining => Mathf.Max(0, this.totalCachesToDestroy - Managers.Turn.cachesDestroyed);
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Because TurnsRemaining is never below zero, only the cache count decides completion.
			bool wereDestroyed = this.CachesRemaining < 1;
			return (this.TurnsRemaining >= 0 && wereDestroyed);
		}


		/// <summary>
		/// Return true if objective failed
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveFailed()
		{
			bool wereDestroyed = this.CachesRemaining < 1;
			// Fails on the last turn once the planned actions are foreseen with caches still
			// remaining, which blocks the commit.
			return (this.TurnsRemaining <= 1 && !wereDestroyed && Managers.Turn.ActionsForeseen());
		}


		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			var prevMaxTurns = maxTurns;
			var prevTotalCaches = totalCachesToDestroy;
			GUILayout.BeginHorizontal();
			GUILayout.Label("Turns");
			try
			{
				// The text field is limited to 3 characters, and the parsed value is clamped to
				// the range 1 to 100.
				maxTurns = int.Parse(GUILayout.TextField(maxTurns.ToString(), 3));
				maxTurns = Mathf.Clamp(maxTurns, 1, 100);
			}
			catch (FormatException)
			{
				// An empty or non-numeric entry resets the value to 1 instead of keeping the
				// previous one.
				maxTurns = 1;
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Total Caches To Destroy");
			try
			{
				totalCachesToDestroy = int.Parse(GUILayout.TextField(totalCachesToDestroy.ToString(), 3));
				totalCachesToDestroy = Mathf.Clamp(totalCachesToDestroy, 1, 100);
			}
			catch (FormatException)
			{
				totalCachesToDestroy = 1;
			}
			GUILayout.EndHorizontal();
			// A true result reports that the editor changed a setting.
			return prevMaxTurns != maxTurns || prevTotalCaches != totalCachesToDestroy;
		}


		/// <summary>
		/// Save level
		/// </summary>
		/// <param name="writer"></param>
		override public void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			// The keys are prefixed with SaveName so that several objectives can share one data
			// block.
			writer.WriteData(this.SaveName + "MaxTurns", this.maxTurns);
			writer.WriteData(this.SaveName + "totalCachesToDestroy",this.totalCachesToDestroy);
		}


		/// <summary>
		/// Load level 
		/// </summary>
		/// <param name="data"></param>
		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			this.maxTurns = data.GetIntValueOrDefault(this.SaveName + "MaxTurns", 1);
			this.totalCachesToDestroy = data.GetIntValueOrDefault(this.SaveName + "totalCachesToDestroy",1);
		}
		#endregion Methods
	}
}
