/*
 * Shows one status as a tinted icon with a count, hiding the whole object when the count is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatusIconDisplay : MonoBehaviour
{
    public StatusData statusIcon = default;
    public TextMeshProUGUI text = default;
    public Image image = default;

    /// <summary>
    /// Refreshes the preview in the editor whenever Inspector values change.
    /// </summary>
    private void OnValidate()
    {
        UpdateIconAndColour();
    }

    public void SetStatusIcon(StatusData _icon)
    {
        statusIcon = _icon;
        UpdateIconAndColour();
    }


    public void UpdateIconAndColour()
    {
        image.sprite = statusIcon.icon;
        // Alpha is forced to 1, so the image stays fully opaque whatever alpha the status colour
        // has.
        image.color = new Color(statusIcon.colour.r, statusIcon.colour.g, statusIcon.colour.b, 1);
        text.gameObject.SetActive(statusIcon.showCountInHealthUI);
    }
	
    public void SetValue(int _value)
    {
        if (_value == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
            gameObject.SetActive(true);

        text.text = _value.ToString();
    }
}
