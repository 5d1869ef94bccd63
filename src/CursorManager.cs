using UnityEngine;

/// <summary>
/// Picks the mouse cursor texture each frame from named cursor pairs. Set holds for one frame only:
/// LateUpdate falls back to the normal cursor on any frame where Set was not called. Callers that
/// want a cursor to persist must call Set every frame, from Update or earlier. The cursor stays
/// hidden until SetVisible(true), because isVisible starts false.
/// </summary>
public class CursorManager : MonoBehaviour
{
    [System.Serializable]
    public struct CursorPair
    {
        public Texture2D normal;
        public Texture2D down;
        public Texture2D Tex
        {
            // The "down" texture is shown while the MenuClick control is held, so every cursor
            // type animates its press.
            get { return Managers.Input.ControlIsPressed("MenuClick") ? down : normal; }
        }
    }

    public bool isDefault { get; private set; }
    public bool isVisible { get; private set; }
    public enum CursorType
    {
        normal,
        action,
        leftClick,
		pan, 
        panAvailable,
        chainShock,
    }

    public CursorPair normal;
    public CursorPair leftClick;
    /// <summary>
    /// Values serialized under the field name "action" still load into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("action")]
    public CursorPair rightclick;
    public CursorPair pan;
    public CursorPair panAvailable;
    public CursorPair chainShock;
    public CursorPair chainShockNoMouse;
    private CursorPair currentCursor;
    /// <summary>
    /// Frame number of the last Set call, compared in LateUpdate to decide whether the chosen
    /// cursor still applies.
    /// </summary>
    int setFrame;

    void Start()
    {
        currentCursor = normal;
        isDefault = true;
    }

    void LateUpdate()
    {
        // Example: Set(pan) in frame 100 stores 100, so LateUpdate in frame 100 keeps pan. In
        // frame 101, with no call, 100 < 101 and the cursor reverts to normal.
        if(setFrame < Time.frameCount)
        {
            currentCursor = normal;
            isDefault = true;
        }

        CursorMode cursorMode = CursorMode.Auto;

        if(!isVisible)
        {
            Cursor.visible = false;
            return;
        }
        else
        {
            Cursor.visible = true;
            // The Vector2.zero hotspot puts the click point at the texture's top-left corner.
            Cursor.SetCursor(currentCursor.Tex, Vector2.zero, cursorMode);
        }
    }

    public void SetVisible(bool _visible)
    {
        isVisible = _visible;
    }

    public void Set(CursorType _type)
    {
        // Normal and panAvailable count as default cursors and every other type does not.
        isDefault = false;
        if (_type == CursorType.normal)
        {
            currentCursor = normal;
            isDefault = true;
        }

        else if(_type == CursorType.action)
        { 
			// Uses whichever mouse button is set to issue orders. If neither is, it shows the
			// normal texture but still leaves isDefault false.
			if (Managers.Input.LeftClickIssueOrder)
				currentCursor = leftClick;
			else if(Managers.Input.RightClickIssueOrder)
                currentCursor = rightclick;
		    else
			    currentCursor = normal;
        }

        else if (_type == CursorType.leftClick)
        {
			currentCursor = leftClick;
        }

        else if (_type == CursorType.pan)
        {
			currentCursor = pan;
        }

        else if (_type == CursorType.panAvailable)
        {
			currentCursor = panAvailable;
            isDefault = true;
        }

        else if (_type == CursorType.chainShock)
        {
            // The chainShock type shows the chainShockNoMouse pair.
            currentCursor = chainShockNoMouse;
        }

        setFrame = Time.frameCount;
    }
}
