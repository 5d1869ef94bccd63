/*
 * A button that also cancels the chain shock panel's ability when clicked.
 */
using UnityEngine;

public class ChainShockCancelButton : Button
{
    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.UI.chainShockPanel.Cancel();
    }   
}
