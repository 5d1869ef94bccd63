using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Effects;

/// <summary>
/// The visible model of a person: where shots and throws start, its laser sights, and the costumes
/// it can wear. Each costume is a child object with a Costume component; the worn one is the only
/// one active.
/// </summary>
public class PersonArtPrefab : MonoBehaviour
{
    public GameObject muzzle;
    public LaserSightEffect laserSight;
    /// <summary>
    /// Extra sights for persons that aim more than one line at once, picked by index.
    /// </summary>
    public List<LaserSightEffect> otherLaserSights;

    public IEnumerable<Costume> costumeList => GetComponentsInChildren<Costume>(true);

    public bool IsValidCostumeName(string _costumeName)
    {
        return costumeList.Any(_costume => _costume.saveName == _costumeName);
    }

    /// <summary>
    /// An unknown name is logged and leaves the current costume on.
    /// </summary>
    public void ChangeToCostume(string _costumeName)
    {
        if (!IsValidCostumeName(_costumeName))
        {
            Dev.LogWarning("Costume", name, "has no costume named", _costumeName);
            return;
        }
        foreach (Costume costume in costumeList)
        {
            costume.gameObject.SetActive(costume.saveName == _costumeName);
        }
    }
}
