using UnityEngine;
using TMPro;

/// <summary>
/// Counts up scaled game time from when it was enabled and shows it to one decimal place.
/// </summary>
public class TimerIncreaser : MonoBehaviour
{
	public TextMeshProUGUI text;

	private float time;

	// Start is called before the first frame update
	private void Start()
    {
		
    }

    // Update is called once per frame
	private void Update()
	{
		// deltaTime is scaled, so the count pauses while timeScale is zero.
		time += Time.deltaTime;
		text.text = time.ToString("N1");
	}
}
