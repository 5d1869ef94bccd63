/*
 * Packs the current level's confidence goals into a base64 string with two bytes per goal: the
 * goal's encoded name, then its GoalState. DecodeGoalState turns such a string back into a
 * name-to-state map. For example, three goals give six bytes, which is an eight-character string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.Perks;

namespace Wizards.Analytics
{
	[CreateAssetMenu(menuName = "Analytics/Goal Encoder")]
	public class GoalEncoder : StringEncoder, Dev.IAutoRefresh
	{
		public enum GoalState { failed, succeeded, previouslyCompleted }

		public string EncodeGoalState()
		{
			var data = new byte[Managers.Level.confidenceGoals.Count() * 2];
			var i = 0;
			foreach (var goal in Managers.Level.confidenceGoals)
			{
				try
				{
					var state = GoalState.failed;
					// previouslyCompleted takes precedence over succeeded.
					if (goal.PreviouslyCompleted())
					{
						state = GoalState.previouslyCompleted;
					}
					else if (goal.IsObjectiveComplete())
					{
						state = GoalState.succeeded;
					}
					data[i] = (byte)Encode(goal.SaveName);
					data[i + 1] = (byte)state;
				}
				catch (KeyNotFoundException e)
				{
					Dev.LogError("GoalEncoder", e.Message, goal.SaveName);
				}
				// i advances even when encoding failed, which leaves that goal's pair as zero
				// bytes.
				i += 2;
			}
			return Convert.ToBase64String(data);
		}

		public Dictionary<string, GoalState> DecodeGoalState(string _encoded)
		{
			var output = new Dictionary<string, GoalState>();
			var data = Convert.FromBase64String(_encoded);
			for (var i = 0; i < data.Length; i += 2)
			{
				var name = DecodeSafe(data[i]);
				// On a duplicate name the first state is kept and later ones are only logged.
				if (output.ContainsKey(name))
				{
					Dev.LogError("GoalEncoder", "Duplicate goal name:", name);
				}
				else
				{
					output.Add(name, (GoalState)data[i + 1]);
				}
			}
			return output;
		}

		public bool AutoRefresh() => AddRange(ConfidenceGoalFactory.Names);
	}
}
