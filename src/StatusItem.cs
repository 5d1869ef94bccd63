/*
 * Pooled UI entry that writes a status title, optionally followed by grey content, into its child
 * text and shows or hides a tinted icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatusItem : MonoBehaviour, PoolableObject
{
    /// <summary>
    /// Placeholders are {0} title, {1} content and {2} colour hex; as a property it reads the grey
    /// from the UI manager on each use.
    /// </summary>
    private string verboseFormat => "<b><color=#" + "{2}>{0}</color></b> <color=#" + ColorUtility.ToHtmlStringRGBA(Managers.UI.lessImportantTextGray) + ">{1}</color>";
    private static string shortFormat = "<b><color=#" + "{2}>{0}</color></b>";
    public Image icon;

    public void SetText(string _title, string _content, Color _color, bool showDescription, Sprite _sprite = null)
    {
        var field = transform.GetComponentInChildren<TextMeshProUGUI>();
        var v = shortFormat;
        if (showDescription)
            v = verboseFormat;
        field.text = string.Format(v, _title, _content, ColorUtility.ToHtmlStringRGBA(_color));

        // Without a sprite the icon is hidden and keeps its previous sprite and colour.
        if (_sprite == null)
        {
            icon.gameObject.ChangeActive(false);
            return;
        }

        icon.sprite = _sprite;
        icon.color = _color;
        icon.gameObject.ChangeActive(true);
    }
    public PoolableObject createdFrom { get; set; }
    GameObject PoolableObject.gameObject => gameObject;
    
    public void EnableObject()
    {
        // Resets the scale and moves the item to the end of its parent's children, so a reused
        // item appears last in layout order.
        transform.localScale = Vector3.one;
        transform.SetAsLastSibling();
        gameObject.ChangeActive(true);
    }

    public void DisableObject()
    {
        gameObject.ChangeActive(false);
    }
}
