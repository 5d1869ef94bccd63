/*
 * A ScriptableObject asset holds a default scene and a list of scenes, and looks scenes up by a
 * short name derived from each scene's name. The first lookup builds a name-to-scene dictionary
 * from `scenes`; after that the dictionary is reused as-is. Unknown or empty names fall back to
 * `defaultScene` with a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Wizards.Stages
{
[CreateAssetMenu(menuName = "Management/Scene List")]
public class SceneListSO : ScriptableObject
{

	public SceneReference defaultScene;
	public List<SceneReference> scenes;

	public IEnumerable<string> GetSceneNames()
	{
		if (sceneMap == null)
			CreateSceneMap();
		return sceneMap.Keys;
	}

	public SceneReference this[string _name]
	{
		get
		{
			if (sceneMap == null)
				CreateSceneMap();

			if (!string.IsNullOrEmpty(_name) && sceneMap.ContainsKey(_name))
				return sceneMap[_name];
				
			Dev.LogWarning("SceneList", "No scene for given name:", _name, "| returning default scene:", defaultScene.SceneName);
			return defaultScene;
		}
	}


	private Dictionary<string, SceneReference> sceneMap;

	private void CreateSceneMap()
	{
		sceneMap = new Dictionary<string, SceneReference>();
		foreach (SceneReference scene in scenes)
		{
			// Dictionary.Add throws if two scenes reduce to the same short name, such as
			// "Scene-Forest" and "Other Scene Forest".
			sceneMap.Add(GetSceneName(scene), scene);
		}
	}

	/// <summary>
	/// Example: "Scene-Forest  Camp" becomes "Scene Forest Camp", the last "scene" (any case) is at
	/// 0, and the five characters after it are dropped, leaving "Forest Camp" after trimming. Names
	/// without "scene" are kept whole, apart from the dash and whitespace cleanup.
	/// </summary>
	public static string GetSceneName(SceneReference _scene)
	{
		string name = _scene.SceneName.Replace("-", " ");
		name = Regex.Replace(name, @"\s+", " ");

		// Find the last instance of "scene" in the string and keep only what follows it
		int sceneIndex = name.ToLowerInvariant().LastIndexOf("scene");
		if (sceneIndex < 0)
			Dev.LogWarning("SceneList", name, "doesn't contain prefix \"scene\"");
		else
			name = name.Substring(sceneIndex + "scene".Length);

		return name.Trim();
	}
}
}
