/*
 * Marker that sits in the shared starting-positions list while enabled and reports its grid cell
 * from its world position. Start disables it, and so removes it from the list, unless that cell is
 * corridor floor.
 */
using System.Collections.Generic;
using Wizards;
using UnityEngine;

public class StartingPosition : MonoBehaviour {

    public GridPosition GridPosition
    {
        get
        {
            return transform.position.AsGridPosition();
        }
    }

    void OnEnable()
    {
        Lists.StartingPositions.Add(this);
    }

    void OnDisable()
    {
        Lists.StartingPositions.Remove(this);
    }

    // Use this for initialization
    void Start () {
        if (!Dev.PositionIsCorridorFloor(GridPosition))
        {
            enabled = false;
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
