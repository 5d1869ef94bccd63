/*
 * A map toolbar button that picks one connection type. Clicking it sets the map manager's cursor
 * type to this button's type. Each frame it shows the selected colour while that type is current,
 * and the inherited unselected colour otherwise.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class ConnectionTypeButton : MapButton
{
    public ConnectionType thisType;
    public TextMeshProUGUI text;
    public Color selectedColour;

    protected void Start()
    {
        text = GetComponentInChildren<TextMeshProUGUI>();
        // The label uses the map's colour for this button's type, so the text matches how the map
        // colours that type.
        text.color = Managers.Map.ColorForConnectionType(thisType);
        background = GetComponent<Image>();
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Map.cursorType = thisType;
        Dev.Log("ConnectionType", "Changed type to", thisType);
    }

    protected override void Update()
    {
        base.Update();
        if (Managers.Map.cursorType == thisType)
            background.color = selectedColour;
        else
            background.color = unselectedColour;
    }
}
