/*
 * Shows the grid cell under the cursor in a text box, either when forced or when developer
 * coordinate display is switched on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CursorCoords : MonoBehaviour
{
	public TextMeshProUGUI text;
    public Image background;
    public bool forceShow;
    

    void Start()
    {
        
    }

    void Update()
    {
        // The && terms bind before ||, so forceShow alone is enough, and otherwise all three debug
        // and UI conditions must hold.
        background.enabled = forceShow || Managers.Debug.showCursorCoords && Managers.Debug.DeveloperMode() && Managers.UI.on;
        text.enabled = background.enabled;

        if(text.enabled)
            text.text = Dev.GetCursorPosition().AsGridPosition().ToString();
    }
}
