/*
 * Hides a list of objects except in level editor mode. It polls the mode each frame and toggles
 * only when it differs from the cached active flag; Start hides them first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowOnlyInLevelEditor : MonoBehaviour
{
    public List<GameObject> objectsToDisable;
    bool active;

    // Use this for initialization
    void Start () {
        SetObjectsActive(false);
    }
	
	// Update is called once per frame
	void Update () {
        if(Mode.LevelEditor())
        {
            if(!active)
            {
                SetObjectsActive(true);
            }
        }
        else
        {
            if(active)
            {
                SetObjectsActive(false);
            }
        }
	}

    void SetObjectsActive(bool _shouldBeActive)
    {
        foreach(GameObject obj in objectsToDisable)
        {
            obj.SetActive(_shouldBeActive);
        }

        active = _shouldBeActive;
    }
}
