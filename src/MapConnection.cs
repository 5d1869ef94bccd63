using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Wizards.SaveSystem;

/// <summary>
/// A string on the map board from a source item to the item its label has been dropped on. Until
/// it is connected, its label waits beside the source item's pin for the player to drag it.
/// </summary>
public class MapConnection : MonoBehaviour
{
    public MapItem sourceMapItem;
    public MapItem destinationMapItem;
    public ConnectionType myType;
    public string correctDestinationName;
    public string hint = "";

    public GameObject labelPrefab;
    public MapConnectionLabel label { get; private set; }
    public float thickness = 4f;
    /// <summary>
    /// Gap between waiting labels below the source pin, in the label's own units.
    /// </summary>
    public float restSpacing = 40f;

    Image stringImage;
    RectTransform rectTra;

    void Awake()
    {
        stringImage = GetComponent<Image>();
        rectTra = GetComponent<RectTransform>();
    }

    void OnDestroy()
    {
        if (label != null)
        {
            Destroy(label.gameObject);
        }
    }

    public void CreateLabel(string _text)
    {
        label = Instantiate(labelPrefab, Managers.Map.mapItems).GetComponent<MapConnectionLabel>();
        label.connection = this;
        label.SetLabel(_text);
    }

    public string GetLabelText() => label.GetLabelText();

    public void SetType(ConnectionType _type)
    {
        myType = _type;
    }

    public bool IsConnected()
    {
        return sourceMapItem != null && destinationMapItem != null;
    }

    /// <summary>
    /// With _includeDependencies, a connection whose dependencies are no longer met counts as wrong.
    /// </summary>
    public bool IsSetCorrectly(bool _includeDependencies)
    {
        return IsConnected() && destinationMapItem.itemName == correctDestinationName
            && (!_includeDependencies || UnmetDependency(destinationMapItem) == null);
    }

    /// <summary>
    /// A MapConnectionDependency on an item lets a connection from toAllowConnectionFrom reach it
    /// only while a connection from needsConnectionFrom is set on it correctly. Returns the first
    /// one not met, or null.
    /// </summary>
    public MapConnectionDependency UnmetDependency(MapItem _destination)
    {
        return _destination.GetComponents<MapConnectionDependency>().FirstOrDefault(_dependency =>
            _dependency.toAllowConnectionFrom == sourceMapItem.itemName
            && !Lists.MapConnections.Any(_conn => _conn.sourceMapItem != null && _conn.sourceMapItem.itemName == _dependency.needsConnectionFrom
                                                 && _conn.destinationMapItem == _destination && _conn.IsSetCorrectly(false)));
    }

    /// <summary>
    /// A connection that ends up correct tells the map, which may finish the stage's objective. A
    /// MustSet one made right is confirmed: it no longer counts as one to make (nor takes a hint).
    /// </summary>
    public void ConnectTo(MapItem _destination)
    {
        destinationMapItem = _destination;
        if (IsSetCorrectly(true))
        {
            if (myType == ConnectionType.MustSet)
            {
                SetType(ConnectionType.Confirmed);
            }
            Managers.Map.OnConnectionValidate();
        }
    }

    void LateUpdate()
    {
        bool connected = IsConnected() && destinationMapItem.gameObject.activeInHierarchy;
        bool visible = label != null && sourceMapItem != null && sourceMapItem.gameObject.activeInHierarchy
                       && (connected || !IsConnected()) && label.ConnectionShouldBeVisible();
        stringImage.enabled = visible;
        if (label == null)
        {
            return;
        }
        label.gameObject.SetActive(visible);
        if (!visible)
        {
            return;
        }

        Vector3 start = sourceMapItem.pin.position;
        if (!label.dragging)
        {
            if (connected)
            {
                label.transform.position = (start + destinationMapItem.pin.position) / 2f;
            }
            else
            {
                // Waiting labels stack up below the pin in the order of the source's connections.
                int index = sourceMapItem.currentConnections.IndexOf(this) + 1;
                label.transform.position = start + Vector3.down * restSpacing * index * label.transform.lossyScale.y;
            }
        }
        Vector3 end = connected ? destinationMapItem.pin.position : label.transform.position;

        stringImage.color = label.hideable ? Managers.Map.hideableStringColour : Managers.Map.ColorForConnectionType(myType);
        transform.position = start;
        float distance = Vector3.Distance(start, end);
        rectTra.sizeDelta = new Vector2(distance / rectTra.lossyScale.x, thickness);
        if (distance > Mathf.Epsilon)
        {
            rectTra.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg);
        }
    }

    public void SaveData(IDataBlockRecorder _writer, string _key)
    {
        _writer.WriteData(_key, GetLabelText());
        _writer.WriteData(_key + "Type", Managers.Map.StringFromConnectionType(myType));
        _writer.WriteData(_key + "Correct", correctDestinationName);
        _writer.WriteData(_key + "Hint", hint);
        _writer.WriteData(_key + "destinationMapItem", IsConnected() ? destinationMapItem.itemName : "");
        _writer.WriteData(_key + "Hideable", label.hideable);
        _writer.WriteData(_key + "Hidden", label.hidden);
    }

    /// <summary>
    /// The destination is restored without any validation, so loading plays no sounds.
    /// </summary>
    public void LoadData(DataBlock _data, string _key)
    {
        string text = _data.GetValueOrDefault(_key, "");
        CreateLabel(text);
        name = text + " connection";
        SetType(Managers.Map.ConnectionTypeFromString(_data.GetValueOrDefault(_key + "Type", "")));
        correctDestinationName = _data.GetValueOrDefault(_key + "Correct", "");
        hint = _data.GetValueOrDefault(_key + "Hint", "");
        string destination = _data.GetValueOrDefault(_key + "destinationMapItem", "");
        destinationMapItem = destination == "" ? null : Managers.Map.FindMapItemByName(destination);
        label.hideable = _data.GetBoolValueOrDefault(_key + "Hideable", false);
        label.hidden = _data.GetBoolValueOrDefault(_key + "Hidden", false);
    }
}
