using TMPro;
using UnityEngine;
using Wizards.Controls;

/// <summary>
/// The tag at the loose end of a map connection. The player drags it onto an item to connect, and
/// drags a connected one away to disconnect. Clicking a hideable connection hides it.
/// </summary>
public class MapConnectionLabel : MonoBehaviour
{
    [System.NonSerialized]
    public MapConnection connection;
    public TextMeshProUGUI text;
    public RoundedPanel background;
    public bool hideable;
    public bool hidden;
    public bool dragging { get; private set; }

    RectTransform rectTra;
    bool pressed;
    float distanceDragged;
    Vector3 cursorLastUpdate;

    void Awake()
    {
        rectTra = GetComponent<RectTransform>();
    }

    public void SetLabel(string _text)
    {
        text.text = _text;
    }

    public string GetLabelText() => text.text;

    public bool ConnectionShouldBeVisible() => !hidden || Managers.Map.showHiddenConnections;

    public void Hide()
    {
        hidden = true;
    }

    public bool IsCurrentlyWrong(bool _includeDependencies)
    {
        return connection.IsConnected() && !connection.IsSetCorrectly(_includeDependencies);
    }

    public void Disconnect()
    {
        connection.destinationMapItem = null;
        Managers.Sound.PlaySound(Managers.Map.connectionDisconnectSound, SoundType.Gameplay);
    }

    /// <summary>
    /// Only CanSet and MustSet connections can be changed by the player.
    /// </summary>
    bool Editable => connection.myType == ConnectionType.CanSet || connection.myType == ConnectionType.MustSet;

    void Update()
    {
        if (!Mode.Map())
        {
            return;
        }
        background.color = hideable ? Managers.Map.hideableLabelColour : Managers.Map.LabelColourForConnectionType(connection.myType);
        text.color = Managers.Map.labelTextColour;

        Vector3 cursor = Managers.Input.CursorPosition;
        bool hovering = rectTra.CenteredContains(cursor);
        if (hovering && Managers.ClickPriority.Request(ClickPriority.mapConnectionGrabbingPriority) && (Editable || hideable))
        {
            Managers.Cursor.Set(CursorManager.CursorType.leftClick);
            if (Editable && connection.IsConnected())
            {
                Managers.Map.disconnectTipSignal = true;
            }
            if (Managers.Input.ControlDown("MenuSelect"))
            {
                pressed = true;
                distanceDragged = 0f;
            }
        }

        if (pressed && Managers.Input.ControlIsPressed("MenuSelect"))
        {
            distanceDragged += (cursor - cursorLastUpdate).magnitude;
            // As with map items, a press becomes a drag only after 15 units of travel.
            if (!dragging && Editable && distanceDragged > 15f)
            {
                dragging = true;
                if (connection.IsConnected())
                {
                    Managers.Map.disconnectCount++;
                    Disconnect();
                }
            }
        }
        else if (pressed)
        {
            pressed = false;
            if (!dragging && hovering && hideable && connection.IsConnected())
            {
                hidden = !hidden;
            }
        }

        bool wasDragging = dragging;
        bool held = dragging;
        if (Managers.ClickPriority.GetDraggingState(ref held))
        {
            Managers.Cursor.Set(CursorManager.CursorType.panAvailable);
            transform.position = cursor;
        }
        dragging = held;
        if (wasDragging && !dragging)
        {
            Drop();
        }
        cursorLastUpdate = cursor;
    }

    /// <summary>
    /// Connects to the item in drop range, unless it is the source or a dependency of that item
    /// rejects the connection, in which case the seer says why.
    /// </summary>
    void Drop()
    {
        MapItem target = Managers.Map.ClosestMapItemInDragDropRange();
        if (target == null || target == connection.sourceMapItem)
        {
            return;
        }
        MapConnectionDependency unmet = connection.UnmetDependency(target);
        if (unmet != null)
        {
            Managers.Map.seerBubble.ShowCustomMessage(unmet.lineToSayWhenRejecting, 0f);
            return;
        }
        connection.ConnectTo(target);
    }
}
