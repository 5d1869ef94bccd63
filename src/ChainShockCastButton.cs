/*
 * A button that saves a move-state entry with the ability's usage string, then has the chain shock
 * panel cast immediately.
 */
using TMPro;
using UnityEngine;

public class ChainShockCastButton : Button
{
    public TextMeshProUGUI buttonText;

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Save.SaveMoveState("Cast Chain Shock", Managers.UI.chainShockPanel.myAbility.GetUsageString());
        Managers.UI.chainShockPanel.CastNow();
    }
}
