/*
 * Shows a label and its value by writing the two strings into two assigned TextMeshPro fields.
 */
using UnityEngine;
using TMPro;

public class StatItem : MonoBehaviour {
	
	public TextMeshProUGUI fieldText;
	public TextMeshProUGUI valueText;
	
	
	public void SetText(string _field, string _value)
	{
		fieldText.text = _field;
		valueText.text = _value;
	}

    private void Awake()
    {
        
    }

	void Update () {
		
	}
}
