/*
 * Stores a rating and a set of problem tags for each level as a string of the form
 * rating|problem,problem, and saves and loads those strings through the save system.
 * RatingsManager keeps only the strings and parses a new LevelRatingData on each read, so editing
 * a returned object changes nothing until it is passed back to SetRatingForLevel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;

public class LevelRatingData
{
	public readonly int rating;
	public readonly HashSet<string> problems;

	public LevelRatingData(int _rating, IEnumerable<string> _problems)
	{
		rating = _rating;
		if (_problems == null)
		{
			problems = new HashSet<string>();
			return;   
		}
		problems = new HashSet<string>(_problems);
	}

	/// <summary>
	/// Parses the form ToString writes; for example "3|late, noisy" gives rating 3 and problems
	/// late and noisy, with whitespace trimmed, empty entries dropped and duplicates merged. A
	/// non-numeric rating makes int.Parse throw.
	/// </summary>
	public LevelRatingData(string _string)
	{
		string[] split = _string.Split('|');

		if (split.Length > 0)
		{
			rating = int.Parse(split[0]);
		} else
		{
			throw new System.Exception("Unable to parse LevelRatingData from string: \"" + _string + "\"");
		}

		problems = new HashSet<string>();
		if (split.Length > 1 && split[1].Length > 0)
		{
			string[] splitProblems = split[1].Split(',');
			foreach (string problemText in splitProblems)
			{
				var trimmed = problemText.Trim();
				if (!string.IsNullOrEmpty(trimmed))
				{
					problems.Add(trimmed);
				}
			}
		}
	}

	public override string ToString()
	{
		string problemsString = Dev.ListToString(problems, false, ",");
		return rating + "|" + problemsString;
	}
}


public class RatingsManager : SaveRatingsBehaviour, ISaveableComponent
{
	Dictionary<string, string> levelRatings;

	public override string SaveName
	{
		get
		{
			return "RatingsManager";
		}
	}

	public LevelRatingData GetRatingForLevel(string _levelName)
	{
		if (levelRatings.ContainsKey(_levelName))
		{
			return new LevelRatingData(levelRatings[_levelName]);
		}
		return null;
	}

	/// <summary>
	/// Every call writes the ratings save straight away.
	/// </summary>
	public void SetRatingForLevel(string _levelName, LevelRatingData _rating)
	{
		levelRatings[_levelName] = _rating.ToString();
		Managers.Save.SaveRatingsData();
	}

	protected override void Awake()
	{
		base.Awake();

		levelRatings = new Dictionary<string, string>();
	}

	public void SaveData(IDataBlockRecorder _writer)
	{
		foreach (var kvp in levelRatings)
		{
			_writer.WriteData(kvp.Key, kvp.Value);
		}
	}

	/// <summary>
	/// Uses Add, so a data block that repeats a level name throws; Awake must already have created
	/// the dictionary.
	/// </summary>
	public void LoadData(DataBlock _data)
	{
		levelRatings.Clear();

		foreach (var data in _data.DataPairs)
		{
			levelRatings.Add(data.key, data.value);	
		}
	}

	public void FinishLoadingData()
	{
	}
}
