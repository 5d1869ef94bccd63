// Stand-in for TextMeshPro (TMPro package): text components keep their text, colour, font and other settings; the
// measurements (parsed text, character/line info, preferred and rendered sizes) are computed from the text with a
// plain metric: each character is half the font size wide, each line 1.2 × the font size high. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset
    {
        public Material material;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index, lineNumber;
        public bool isVisible;
        public float pointSize;
        public Vector3 bottomLeft, topRight;
        public Color32 color;
    }

    public struct TMP_LineInfo
    {
        public int characterCount, visibleCharacterCount, firstCharacterIndex, lastCharacterIndex;
        public float width, lineHeight;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, lineCount, wordCount, spaceCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    /// <summary>Base of the text components, a UI graphic as in the package.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex tags = new Regex("<[^<>]+>");
        [SerializeField] protected string m_text = "";
        TMP_TextInfo info;
        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; havePropertiesChanged = true; } }
        public TMP_FontAsset font;
        public Material fontSharedMaterial, fontMaterial;
        public float fontSize = 36, characterSpacing, lineSpacing;
        public bool enableWordWrapping = true, richText = true, havePropertiesChanged;
        public int maxVisibleCharacters = 99999, maxVisibleLines = 99999, firstVisibleCharacter;
        public Vector4 margin;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public void SetText(string text) => this.text = text;
        public void SetText(string text, bool syncTextInputBox) => this.text = text;
        public void SetText(string format, float arg0) => text = Format(format, arg0);
        public void SetText(string format, float arg0, float arg1) => text = Format(format, arg0, arg1);
        public void SetText(string format, float arg0, float arg1, float arg2) => text = Format(format, arg0, arg1, arg2);
        public void SetText(StringBuilder sb) => text = sb.ToString();
        // TMP's format: {0}, {1}… with an optional :N decimals, e.g. "{0:2}".
        static string Format(string format, params float[] args) =>
            Regex.Replace(format, @"\{(\d)(?::(\d+))?\}", m => args[int.Parse(m.Groups[1].Value)].ToString("F" + (m.Groups[2].Success ? m.Groups[2].Value : "0"), System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText() => richText ? tags.Replace(m_text ?? "", "") : m_text ?? "";

        float CharWidth => fontSize * 0.5f + characterSpacing * fontSize / 100f;
        float LineHeight => fontSize * 1.2f + lineSpacing * fontSize / 100f;
        float Width => rectTransform != null ? rectTransform.rect.width - margin.x - margin.z : float.PositiveInfinity;
        float Height => rectTransform != null ? rectTransform.rect.height - margin.y - margin.w : float.PositiveInfinity;

        // Breaks the parsed text into lines: at '\n', and at the last space that keeps a line within the width when wrapping.
        List<string> Lines(float width)
        {
            var lines = new List<string>();
            int perLine = enableWordWrapping && width > 0 && !float.IsInfinity(width) ? Math.Max(1, (int)(width / CharWidth)) : int.MaxValue;
            foreach (var para in GetParsedText().Split('\n'))
            {
                string rest = para;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines;
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text, 0, 0);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0, 0);
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string keep = m_text; m_text = text ?? "";
            var lines = Lines(width > 0 ? width - margin.x - margin.z : float.PositiveInfinity);
            m_text = keep;
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth + margin.x + margin.z, lines.Count * LineHeight + margin.y + margin.w);
        }
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => rectTransform != null ? GetPreferredValues(m_text, rectTransform.rect.width, 0).y : GetPreferredValues().y;

        public TMP_TextInfo textInfo { get { if (info == null || havePropertiesChanged) ForceMeshUpdate(); return info; } }
        public int characterCount => textInfo.characterCount;

        /// <summary>Lays the parsed text out in lines (see Lines) and fills textInfo.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            havePropertiesChanged = false;
            info = new TMP_TextInfo { textComponent = this };
            var lines = Lines(Width);
            var chars = new List<TMP_CharacterInfo>();
            var lineInfos = new List<TMP_LineInfo>();
            float left = rectTransform != null ? rectTransform.rect.xMin + margin.x : 0, top = rectTransform != null ? rectTransform.rect.yMax - margin.y : 0;
            for (int ln = 0; ln < lines.Count; ln++)
            {
                var li = new TMP_LineInfo { firstCharacterIndex = chars.Count, characterCount = lines[ln].Length, width = lines[ln].Length * CharWidth, lineHeight = LineHeight };
                for (int i = 0; i < lines[ln].Length; i++)
                {
                    char c = lines[ln][i];
                    int index = chars.Count;
                    bool visible = !char.IsWhiteSpace(c) && index >= firstVisibleCharacter && index < maxVisibleCharacters && ln < maxVisibleLines;
                    if (visible) li.visibleCharacterCount++;
                    if (c == ' ') info.spaceCount++;
                    chars.Add(new TMP_CharacterInfo
                    {
                        character = c, index = index, lineNumber = ln, isVisible = visible, pointSize = fontSize, color = color,
                        bottomLeft = new Vector3(left + i * CharWidth, top - (ln + 1) * LineHeight, 0),
                        topRight = new Vector3(left + (i + 1) * CharWidth, top - ln * LineHeight, 0),
                    });
                }
                li.lastCharacterIndex = chars.Count - 1;
                lineInfos.Add(li);
                foreach (var w in lines[ln].Split(' ')) if (w.Length > 0) info.wordCount++;
            }
            info.characterInfo = chars.ToArray();
            info.characterCount = chars.Count;
            info.lineInfo = lineInfos.ToArray();
            info.lineCount = lineInfos.Count;
        }
        public float renderedWidth { get { float w = 0; foreach (var l in textInfo.lineInfo) w = Mathf.Max(w, l.width); return w; } }
        public float renderedHeight => textInfo.lineCount * LineHeight;
        public Bounds textBounds => new Bounds(Vector3.zero, new Vector3(renderedWidth, renderedHeight, 0));
        public Bounds bounds => textBounds;
        public bool isTextOverflowing => renderedHeight > Height || (!enableWordWrapping && renderedWidth > Width);
        public void ClearMesh() { }
        public void UpdateMeshPadding() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The 3D text component (not on a canvas).</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class SelectionEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SelectionEvent onSelect = new SelectionEvent(), onDeselect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent(), onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public TMP_Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public bool readOnly;
        string m_Text = "";
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);
        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == m_Text) return;
            m_Text = value;
            caretPosition = Mathf.Min(caretPosition, value.Length);
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (notify) onValueChanged.Invoke(value);
        }
        public void ActivateInputField() { if (IsInteractable()) { isFocused = true; caretPosition = m_Text.Length; } }
        public void DeactivateInputField(bool clearSelection = false) { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_Text); } }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); onDeselect.Invoke(m_Text); }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSubmit(BaseEventData eventData) { if (!readOnly) { onSubmit.Invoke(m_Text); DeactivateInputField(); } }
    }
}
