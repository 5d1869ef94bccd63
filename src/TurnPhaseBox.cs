/*
 * Switches a phase box between full and minimised form: the description shows only when full, and
 * the box height becomes fullHeight or minimisedHeight while its width is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TurnPhaseBox : MonoBehaviour
{
    public float fullHeight;
    public float minimisedHeight;
    public GameObject description;
    public RectTransform box;

    public void SetVisibility(bool full){
        this.description.SetActive(full);
        if(full){
            this.box.sizeDelta = new Vector2(this.box.sizeDelta.x, this.fullHeight);
        }
        else {
            this.box.sizeDelta = new Vector2(this.box.sizeDelta.x, this.minimisedHeight);
        }
    }
}
