/*
 * Drives a fill-bar display. SetProgress stores the value, sets the fill amount and label, and
 * plays a sound once when progress first reaches 1. While progress is strictly between 0 and 1, it
 * also moves a spawned drag bar to the cursor's x and raises a one-frame signal. Update uses that
 * signal to show or hide the bar, then clears it. It also fades a looping hum in while the bar is
 * partly filled and out otherwise, stopping the hum once its volume reaches zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards;

public class DragFillProgress : MonoBehaviour
{
	public Image fillImage;
	public string notFullLabel;
	public string fullLabel;
    public TextMeshProUGUI label;
    public GameObject dragBar;
    public Image dragTread;
    public GameObject dragBarPrefab;
    /// <summary>
    /// Read and cleared by every Update, so the drag bar stays shown only while SetProgress keeps
    /// reporting partial progress each frame.
    /// </summary>
    bool dragSignal;
    public AudioSource loopSource;
    public AudioClip filledSound;
    public float maxHumVolume;

	float progress;

	private void Awake()
	{
		label = GetComponentInChildren<TextMeshProUGUI>();
        // The bar becomes a sibling under this object's parent, moved last so it draws above the
        // other siblings.
        dragBar = Instantiate(dragBarPrefab, transform.parent);
        dragBar.transform.SetAsLastSibling();
    }

    public void Show(bool _visible)
	{
		label.enabled = _visible;
		fillImage.enabled = _visible;
        dragTread.enabled = _visible;
	}

    private void Update()
    {
        dragBar.SetActive(dragSignal);
        dragSignal = false;

		if (progress > 0.0f && progress < 1.0f)
		{
			if(loopSource.volume < maxHumVolume)
			{
				// Volume rises about one unit per real second, unaffected by time scale, until it
				// reaches maxHumVolume.
				loopSource.volume += Time.unscaledDeltaTime;
			}

			if(!loopSource.isPlaying)
			{
				loopSource.Play();
			}
		}

		else
		{
			if(loopSource.volume > 0)
			{
				loopSource.volume -= Time.unscaledDeltaTime;
			}
			else
			{
				loopSource.Stop();
			}
		}
    }

    public void SetProgress(float _progress)
	{
		// Compares against the previously stored value, so 0.9 then 1.0 plays the sound, while 1.0
		// then 1.0 does not.
		if (progress < 1 && _progress >= 1)
		{
			Managers.Sound.PlaySound(filledSound, SoundType.Gameplay);
		}

		progress = _progress;
		fillImage.fillAmount = _progress;

		bool full = _progress >= 1f;
		label.text = full ? fullLabel : notFullLabel;

        Vector2 cursorPos = GetComponent<RectTransform>().InverseTransformPoint(Managers.Input.CursorPosition);

		if(_progress > 0 && _progress < 1)
		{
			dragBar.transform.SetX(Managers.Input.CursorPosition.x);
            dragSignal = true;
		}
    }
}
