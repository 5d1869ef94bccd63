using UnityEngine;

/// <summary>
/// Surnames for units whose class adds one to its name (ClassData.addSurname). One shared
/// instance holds the list.
/// </summary>
public class NamesManager
{
	private static NamesManager instance;

	private readonly string[] surnames = new string[]
	{
		"Abbott", "Barker", "Carver", "Dalton", "Ellison", "Fletcher", "Garner", "Hale",
		"Ingram", "Jennings", "Keller", "Lowe", "Marsh", "Norris", "Osborne", "Pike",
		"Quinn", "Rowe", "Sutton", "Thorne", "Underwood", "Vance", "Walsh", "Yates",
	};

	public static NamesManager GetInstance()
	{
		if (instance == null)
		{
			instance = new NamesManager();
		}
		return instance;
	}

	public string GetRandomName()
	{
		return surnames[Random.Range(0, surnames.Length)];
	}
}
