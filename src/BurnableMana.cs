/*
 * Mana that ignites when mildfire reaches one of its listed trigger positions, then switches from
 * its unignited look to its ignited look. Instances register in a shared list while enabled.
 * PositionWasIgnited checks a single fire position against the triggers, while
 * ExistingFireIgniteNewMana looks for current mildfire tiles at each trigger. Only the ignited
 * flag is saved, and the look is refreshed in FinishLoadingData once loading is done.
 */
using System.Collections.Generic;
using UnityEngine;

using Wizards.SaveSystem;

public class BurnableMana : MonoBehaviour, ISaveableComponent
{
    public bool canBeIgnited = true;
    public bool ignited = false;
    public List<Transform> positionsThatIgniteMe;    
    public GameObject unignitedLook;
    public GameObject ignitedLook;

    void OnEnable()
    {
        Lists.BurnableMana.Add(this);
    }

    void OnDisable()
    {
        Lists.BurnableMana.Remove(this);
    }

	public void PositionWasIgnited(GridPosition position)
	{
		if (canBeIgnited && !ignited)
		{
			foreach (Transform transform in positionsThatIgniteMe)
			{
				if (transform != null)
				{
					Dev.Log("Burnables", "testing position", transform.position, "against mildfire at", position);
					// Both sides are compared as grid positions, so a trigger only needs to be in
					// the same cell as the fire, not at its exact position.
					if (position == transform.position.AsGridPosition())
					{
						Dev.Log("Burnables", "<color=green>positions matched, igniting</color>");
						Ignite();
						break;
					}
					else
					{
						Dev.Log("Burnables", "positions don't match");
					}
				}
			}
		}
	}

    public void ExistingFireIgniteNewMana()
    {
        if (canBeIgnited && !ignited)
        {
            foreach (Transform transform in positionsThatIgniteMe)
            {
                if (transform != null)
                {
                    Dev.Log("Burnables", "looking for mildfire at testing position", transform.position);
                    // A null result means no mildfire tile sits at this trigger's grid position.
                    if (Dev.ListMemberAtPosition(transform.position.AsGridPosition(), Lists.MildfireTiles) != null)
                    {
                        Dev.Log("Burnables", "<color=green>positions matched, igniting</color>");
                        Ignite();
                        break;
                    }
                    else
                    {
                        Dev.Log("Burnables", "positions don't match");
                    }
                }
            }
        }
    }

    public void Ignite()
    {
        // Mana that is already ignited is left alone, so the look updates only on the first
        // ignition.
        if (!ignited)
        {
            ignited = true;
            UpdateLook();
        }
    }

    void UpdateLook()
    {
        if (unignitedLook != null)
        {
            unignitedLook.SetActive(!ignited);
        }
        if (ignitedLook != null)
        {
            ignitedLook.SetActive(ignited);
        }
    }

    #region Save/Load
    public void SaveData(IDataBlockRecorder _writer)
    {
        _writer.WriteData("ignited", ignited);
    }

    public void LoadData(DataBlock _data)
    {
        // LoadData only sets the flag; updating the look waits for FinishLoadingData.
        ignited = _data.GetBoolValueOrDefault("ignited");
    }

    public void FinishLoadingData()
    {
        UpdateLook();
    }

    #endregion
}
