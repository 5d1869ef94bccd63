/*
 * Zooms a UI rect from its starting scale and position up to maxScale, with zoomTarget centred on
 * screen, once ZoomSlow or ZoomFast sets a mode. Progress runs from 0 to 1 over several frames,
 * and messageOnComplete is sent once, when progress first reaches 1.
 */
using UnityEngine;
 
public class ZoomAndPanRect : MonoBehaviour
{
    public RectTransform zoomTarget;
    public float maxScale = 155;
 
    public enum ZoomMode
    {
        None,
        Slow, 
        Fast
    }
 
    float zoomProgress;
    float initialScale;
    public RectTransform rectTra;
 
    public string messageOnComplete;
 
    public AnimationCurve curve;
 
    public ZoomMode mode;
 
    public float slowSpeed;
 
    public float initialFastSpeed;
    public float finalFastSpeed;
 
    /// <summary>
    /// Stored as a fraction of the screen size so the start point keeps its relative place if the
    /// resolution changes; for example, (960, 540) on a 1920x1080 screen is kept as (0.5, 0.5).
    /// </summary>
    Vector3 screenRelativeInitialPosition;
    
    Vector3 InitialPosition 
    {
        get { return Vector3.Scale(screenRelativeInitialPosition, new Vector3(Screen.width, Screen.height, 1)); }
        set { screenRelativeInitialPosition = Vector3.Scale(value, new Vector3(1.0f / Screen.width, 1.0f / Screen.height, 1)); }
    }
 
 
    void Awake ()
    {
        initialScale = rectTra.localScale.x;
        InitialPosition = rectTra.transform.position;
    }
   
    public void ZoomSlow ()
    {
        mode = ZoomMode.Slow;
 
    }
    public void ZoomFast ()
    {
        mode = ZoomMode.Fast;
    }
 
    void Update ()
    {
        if(mode != ZoomMode.None)
        {
            if(zoomProgress < 1.0f)
            {
                float speed = slowSpeed;
                if(mode == ZoomMode.Fast)
                {
                    // Fast mode speeds up from initialFastSpeed toward finalFastSpeed as progress
                    // rises; halfway through, it uses the average of the two.
                    speed = Mathf.Lerp(initialFastSpeed, finalFastSpeed, zoomProgress);
                }
                zoomProgress += Time.deltaTime * speed;
                if(zoomProgress >= 1.0f)
                {
                    Dev.Log("ZoomFade", "zoomprogress 1");
                    Managers.Message.SendMessage(messageOnComplete);
                }
            }
            else
            {
                // After completion, progress is pinned at 1, so the message is not sent again.
                zoomProgress = 1.0f;
            }
 
            SetZoomProgress(zoomProgress);
        }
    }
 
    void SetZoomProgress (float _progress)
    {
        if(_progress >= 1.0f)
        {
            rectTra.localScale = maxScale * Vector3.one;
            SetCenter(zoomTarget.position);
        }
        else
        {
            // Applies the full zoom and centring first, only to read the end position, then
            // rescales and lerps from the starting values.
            rectTra.localScale = maxScale * Vector3.one;
            SetCenter(zoomTarget.position);
 
            Vector3 finalPosition = rectTra.position;
 
            float lerp = _progress;
            rectTra.localScale = (Mathf.Lerp(initialScale, maxScale, lerp) * Vector3.one);
            rectTra.position = Vector3.Lerp(InitialPosition, finalPosition, lerp);
        }
    }
 
    void SetCenter (Vector2 _center)
    {
        // The offset that moves _center onto the middle of the screen.
        Vector3 offset = new Vector3(Screen.width/2.0f, Screen.height/2.0f, 0.0f)
            - new Vector3(_center.x, _center.y, 0.0f);
        rectTra.position += offset;
    }

}
