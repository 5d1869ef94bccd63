using UnityEngine;

public class Watermark : MonoBehaviour
{
    [SerializeField] CanvasGroup canvasGroup;
    public bool bottom = false;

    Watermark other;

    // Start is called before the first frame update
    void Start()
    {
        // Hides the watermark on its first frame; Update hides it again whenever it is
        // reactivated.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        gameObject.SetActive(false);
    }

    bool sv(Watermark w)
    {
        return w.bottom != bottom;
    }
}
