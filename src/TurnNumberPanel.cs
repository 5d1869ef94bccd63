/*
 * Shows the turn number briefly. Show restarts a stay timer, and the fader follows whether that
 * timer is running. The canvas alpha follows the fader and is forced to zero while the UI is off.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TurnNumberPanel :  MonoBehaviour
{
    public TextMeshProUGUI text;
    CanvasGroup canvasGroup;
    Fader fader = new Fader(0, 0.5f);
    ManualTimer stayTimer = new ManualTimer(2.5f);
    public bool visible = true;

    void Awake(){
        canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
        text = GetComponentInChildren<TextMeshProUGUI>();
    }

    public void Show(int _count){
        this.text.text = $"turn <color=white>{_count}</color>";
        this.stayTimer.Start();
        visible = true;
    }

    void Update(){


        fader.Update(stayTimer.started);

        if(stayTimer.Complete){
            stayTimer.Stop();
        }

        this.canvasGroup.alpha = this.fader.progress;
        if(!Managers.UI.on){
            this.canvasGroup.alpha = 0.0f;
        }

        // visible turns false once the panel is fully transparent.
        if(this.canvasGroup.alpha <= 0f){
            visible = false;
        }
    }
}
