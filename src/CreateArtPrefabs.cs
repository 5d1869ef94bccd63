/*
 * Spawns a copy of every listed art prefab at start, keeps each copy's name unsuffixed and runs a
 * rotation fix on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateArtPrefabs : MonoBehaviour
{
    public List<GameObject> allArtPrefabs;

    void Start()
    {
        foreach (var prefab in allArtPrefabs)
        {
            var instance = Instantiate(prefab);
            // Instantiate appends "(Clone)" to names, so the prefab's name is copied back.
            instance.name = prefab.name;
            instance.AddComponent<FixArtPrefabRotation>().DoIt();
        }
    }

    void Update()
    {

    }
}
