/*
 * Deactivates this object unless _connections holds mapItemName with exactly connectionsNeeded.
 * With connectionsNeeded 1, a count of 2, a missing key or a null dictionary hides it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditsOutcome : MonoBehaviour {
    public string mapItemName;
    public int connectionsNeeded = 1;

    public void HideIfNeeded(Dictionary<string, int> _connections) {
        if (_connections != null && _connections.ContainsKey(mapItemName)) {
            if (_connections[mapItemName] != connectionsNeeded) {
                gameObject.SetActive(false);
            }
        } else {
            gameObject.SetActive(false);
        }
    }
}
