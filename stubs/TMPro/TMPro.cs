// Stand-in for TextMeshPro (TMPro package): text components keep their text, colour, font and other settings;
// input fields keep their text and raise their events. Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset
    {
    }

    /// <summary>Base of the text components, a UI graphic as in the package.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; } }
        public TMP_FontAsset font;
        public float fontSize = 36;
        public Vector4 margin;

        public void SetText(string text) => this.text = text;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The 3D text component (not on a canvas).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class SelectionEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SelectionEvent onSelect = new SelectionEvent(), onDeselect = new SelectionEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public TMP_Text textComponent;
        public Graphic placeholder;
        string m_Text = "";

        public string text { get => m_Text; set => SetText(value, true); }
        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (value == m_Text) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (notify) onValueChanged.Invoke(value);
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { base.OnDeselect(eventData); onDeselect.Invoke(m_Text); }
    }
}
