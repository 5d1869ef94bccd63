/*
 * Deactivates every object in the placeholders list in Awake, skipping null entries, so those
 * objects are inactive from the start.
 */
using System.Collections.Generic;
using Wizards;
using UnityEngine;

public class PlaceholderDisabler : MonoBehaviour
{
    public List<GameObject> placeholders = new List<GameObject>();
    private void Awake()
    {
        foreach (var _placeholder in placeholders)
        {
            if (_placeholder != null)
            {
                _placeholder.SetActive(false);
            }
        }
    }
 }
