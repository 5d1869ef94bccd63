/*
 * Each frame, expands or minimises every phase box and full-only object from showFullSignal, which
 * the cursor sets when below the guide's top edge and other code may also set. The signal is then
 * cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TurnPhaseGuideManager : MonoBehaviour
{
    public bool showFullSignal;
    RectTransform rectTra;
    public CanvasGroup canvas;
    public List<TurnPhaseBox> allBoxes = new List<TurnPhaseBox>();
    public List<GameObject> thingsToShowOnlyInFull = new List<GameObject>();
    void Awake(){
        rectTra = GetComponent<RectTransform>();
        
    }

    void Update(){
        Vector2 c = rectTra.InverseTransformPoint(Managers.Input.CursorPosition);
        Dev.Log("PhaseMouseover", "cy", c.y, "cx", c.x, "Box:", rectTra.rect.yMin, rectTra.rect.yMax);
        if (c.y < rectTra.rect.yMax) {
            showFullSignal = true;
        }

        // The guide is visible only in game mode while the tutorial named Teach Rewind is active;
        // otherwise it stays transparent but its boxes are still updated.
        if (Mode.Game() && Managers.Instructions.currentTutorialName == "Teach Rewind") {
            canvas.alpha = 1.0f;
        } else {
            canvas.alpha = 0.0f;
        }
        foreach (TurnPhaseBox b in allBoxes) {
            b.SetVisibility(showFullSignal);
        }
        foreach(GameObject obj in thingsToShowOnlyInFull) {
            obj.SetActive(showFullSignal);
        }
        showFullSignal = false;
    }
}
