/*
 * Hands out readable replacements for configured fonts while the locally saved readable-font
 * option is on. Awake builds a lookup from the serialized replacement list, GetReplacementFont
 * consults it, and the save block stores only that option.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Wizards.SaveSystem;

public class FontManager: SaveOptionsBehaviour, ISaveableComponent
{
    [Serializable]
    public struct FontReplacement
    {
        public TMP_FontAsset toReplace;
        public TMP_FontAsset replaceWith;
    }

    public List<FontReplacement> fontReplacements;

    [NonSerialized]
    public bool useReadableFont;

    public override bool LocalOptions
    {
        get { return true; }
    }
    public override string SaveName { get { return "FontManager"; } }


    private Dictionary<TMP_FontAsset, TMP_FontAsset> replacementMap;

    protected override void Awake() {
        base.Awake();
        replacementMap = new Dictionary<TMP_FontAsset, TMP_FontAsset>();
        foreach(var f in fontReplacements) {
            // The duplicate is logged, yet Dictionary.Add below still throws for the existing key.
            if (replacementMap.ContainsKey(f.toReplace)) {
                Dev.LogError("FontManager", "Multiple replacements configured for font:", f.toReplace.name);
            }
            replacementMap.Add(f.toReplace, f.replaceWith);
        }
    }

    public TMP_FontAsset GetReplacementFont(TMP_FontAsset _toReplace) {
        if (useReadableFont && replacementMap.ContainsKey(_toReplace)) {
            return replacementMap[_toReplace];
        }

        // Null means keep the original font: the option is off or the font has no entry.
        return null;
    }

    #region Save
    public void SaveData(IDataBlockRecorder _writer) {
        _writer.WriteData("useReadableFont", useReadableFont);
    }
        
    public void LoadData(DataBlock _data) {
        // Missing saved data leaves the readable font off.
        useReadableFont = _data.GetBoolValueOrDefault("useReadableFont", false);
    }

    public void FinishLoadingData() { }
        
    #endregion
}
