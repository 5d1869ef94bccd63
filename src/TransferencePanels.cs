/*
 * Shows two choice panels from one-frame signals. Any code can set a show flag on each frame it
 * wants a panel visible; Update applies the flags and clears them, so a panel hides the frame
 * after the signal stops. Awake hides both panels.
 */
using UnityEngine;

public class TransferencePanels : MonoBehaviour
{
    public GameObject chooseVictimPanel;
    public GameObject chooseProtecteePanel;

    public bool showVictimPanelSignal;
    public bool showProtecteePanelSignal;

    void Awake()
    {
        chooseProtecteePanel.SetActive(false);
        chooseVictimPanel.SetActive(false);
    }

    private void Start()
    {
        Managers.UI.transferencePanels = this;
    }

    // Update is called once per frame
    void Update()
    {
        chooseProtecteePanel.SetActive(showProtecteePanelSignal);
        chooseVictimPanel.SetActive(showVictimPanelSignal);
        showProtecteePanelSignal = false;
        showVictimPanelSignal = false;
    }
}
