/*
 * Defines a status as an editor-created asset holding its colour, icon, name and description, and
 * builds TextMeshPro rich-text strings from them. Header methods join an inline sprite tag tinted
 * with the status colour, spacing strings from the UI manager and white text. Description methods
 * treat the description as a format string and insert a value into it.
 */
using UnityEngine;
using Wizards;

[CreateAssetMenu(menuName = "Status Data")]
public class StatusData: ScriptableObject
{
    public Color colour;
    public Sprite icon;
    public string displayName;
    [TextArea]
    public string description;
    public bool alwaysShowDescription;

    /// <summary>
    /// Serialized but hidden in the Inspector; SaveName exposes it read-only and is the key
    /// StatusItemManager looks statuses up by.
    /// </summary>
    [SerializeField, HideInInspector]
    private string saveName;
    public string SaveName => saveName;

    protected virtual string GetSaveName() => Dev.NormalizeStringNoWhitespace(name);


    public virtual bool showCountInHealthUI => true;


    public string GetHeader(int _value) => GetHeader(_value.ToString());
    public string GetHeader(string _value) => GetSpriteTag() 
                                                + Managers.UI.spaceBetweenIconAndNumber 
                                                + "<color=white>" + _value + Managers.UI.spaceBetweenNumberAndText
                                                + displayName
                                                + "</color>";
    public string GetHeaderWithoutStatusName(string _value) => GetSpriteTag()
                                                               + Managers.UI.spaceBetweenIconAndNumber
                                                               + "<color=white>" + _value + "</color>";
    public virtual string GetHeader() => GetSpriteTag()
                                                + Managers.UI.spaceBetweenNumberAndText
                                                + "<color=white>" + displayName + "</color>";
    /// <summary>
    /// The value fills the {0} placeholder, so a description of "Deals {0} damage" with 3 gives
    /// "Deals 3 damage"; braces that are not valid placeholders make string.Format throw a
    /// FormatException.
    /// </summary>
    public string GetDescription(int _value)
    {
        return string.Format(description, _value);
    }

    public string GetDescription(string _value)
    {
        return string.Format(description, _value);
    }

    public string GetSpriteTag()
    {
        return GetSpriteTag(colour);
    }

    public string GetSpriteTag(Color _colourOverride)
    {
        // The colour is written as eight hex digits (RGBA), so alpha is part of the tint, and the
        // sprite is looked up by the icon's name.
        return string.Format("<sprite name=\"{0}\" color=\"#{1}\">", icon.name, ColorUtility.ToHtmlStringRGBA(_colourOverride));
    }
}
