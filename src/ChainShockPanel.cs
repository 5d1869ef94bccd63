/*
 * Registers itself with Managers.UI on Awake and shows the cast and cancel buttons only for an
 * Update that follows a SetAbilityAndShowSignal call. Callers must signal again each frame to keep
 * the buttons visible.
 */
using TMPro;
using UnityEngine;

public class ChainShockPanel : MonoBehaviour
{
    public ChainShockCastButton castButton { get; private set; }
    public ChainShockCancelButton cancelButton { get; private set; }
    private bool showPanelSignal;
    public CustomChainLightning myAbility { get; private set; }

    private void Awake()
    {
        castButton = GetComponentInChildren<ChainShockCastButton>();
        cancelButton = GetComponentInChildren<ChainShockCancelButton>();
        Managers.UI.chainShockPanel = this;
    }

    public void SetAbilityAndShowSignal(CustomChainLightning _ability)
    {
        myAbility = _ability;
        showPanelSignal = true;
        Dev.Log("ChainButton", "SetAbilityAndShowSignal", "myAbility", myAbility,  "showPanelSignal", showPanelSignal);
    }

    public void Cancel()
    {
        // Cancel and CastNow rely on myAbility having been set by SetAbilityAndShowSignal.
        myAbility.ResetEverything();
    }

    public void CastNow()
    {
        myAbility.CastNow();
    }

    public void SetCastButtonText(string _text)
    {
        castButton.buttonText.text = _text;
    }

    void Update()
    {
        Dev.Log("ChainButton", "Update showPanelSignal", showPanelSignal, "myAbility", myAbility);
        castButton.gameObject.SetActive(showPanelSignal);
        cancelButton.gameObject.SetActive(showPanelSignal);
        // Cleared each frame, so the buttons hide on the next Update unless signalled again.
        showPanelSignal = false;
    }
}
