/*
 * Holds three strings set in the inspector and has no behavior.
 */
using UnityEngine;
using Wizards.Controls;

public class MapConnectionDependency : MonoBehaviour {
    public string needsConnectionFrom;
    public string toAllowConnectionFrom;
    public string lineToSayWhenRejecting;
}
