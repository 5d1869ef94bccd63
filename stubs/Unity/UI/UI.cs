// Stand-in for Unity's uGUI package (UnityEngine.UI) and the canvas components of the engine (Canvas, CanvasGroup,
// CanvasRenderer): components keep the values set on them; nothing is drawn; layout groups place their children in a row or column.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public float scaleFactor = 1;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, ignoreParentGroups;
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1;
        public void SetAlpha(float a) => alpha = a;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool interactable = true;
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled) { if (!g.interactable) return false; if (g.ignoreParentGroups) break; }
            }
            return true;
        }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool _on;
        public bool isOn { get => _on; set { if (_on == value) return; _on = value; if (graphic != null) graphic.canvasRenderer.SetAlpha(value ? 1 : 0); onValueChanged.Invoke(value); } }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        float _value;
        public float value { get => _value; set { value = Mathf.Clamp01(value); if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
        public void SetValueWithoutNotify(float v) => _value = Mathf.Clamp01(v);
    }

    /// <summary>The normalized positions move the content within the viewport by the content's overflow
    /// (content anchored at the top); no dragging or inertia runs.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public bool vertical = true;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 stored = new Vector2(0, 1);
        RectTransform view => viewport != null ? viewport : transform as RectTransform;
        float Hidden(int axis) => content == null || view == null ? 0 : axis == 1 ? content.rect.height - view.rect.height : content.rect.width - view.rect.width;
        float Get(int axis)
        {
            float hidden = Hidden(axis);
            if (hidden <= 0) return axis == 1 ? stored.y : stored.x;
            return axis == 1 ? 1 - content.anchoredPosition.y / hidden : -content.anchoredPosition.x / hidden;
        }
        void Set(int axis, float v)
        {
            if (axis == 1) stored.y = v; else stored.x = v;
            float hidden = Hidden(axis);
            if (hidden > 0)
            {
                var p = content.anchoredPosition;
                if (axis == 1) p.y = (1 - v) * hidden; else p.x = -v * hidden;
                content.anchoredPosition = p;
            }
            var bar = axis == 1 ? verticalScrollbar : horizontalScrollbar;
            if (bar != null) bar.SetValueWithoutNotify(v);
            onValueChanged.Invoke(normalizedPosition);
        }
        public float verticalNormalizedPosition { get => Get(1); set => Set(1, value); }
        public Vector2 normalizedPosition { get => new Vector2(Get(0), Get(1)); set { Set(0, value.x); Set(1, value.y); } }
    }

    // ---- Layout: the values are kept; no layout pass is run. ----
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public bool childScaleHeight;

        /// <summary>Each frame: the active children that take part in layout, one after another from the top left corner
        /// inside the padding (a column, or a row for a horizontal group), each keeping its size.</summary>
        void LateUpdate()
        {
            // Only the order of the children and the padding are used here. childAlignment,
            // childScaleHeight and spacing are not read, and no child is resized or expanded,
            // unlike Unity's layout groups.
            bool column = this is VerticalLayoutGroup;
            float at = column ? padding.top : padding.left;
            foreach (var child in transform.children.ToArray())
            {
                // LayoutElement preferred sizes are never read here. A child keeps its current
                // rect size.
                if (!(child is RectTransform c) || !c.gameObject.activeSelf || (c.GetComponent<LayoutElement>()?.ignoreLayout ?? false)) continue;
                var size = c.rect.size;
                c.anchorMin = c.anchorMax = new Vector2(0, 1);
                c.sizeDelta = size;
                var corner = column ? new Vector2(padding.left, at) : new Vector2(at, padding.top);
                c.anchoredPosition = new Vector2(corner.x + size.x * c.pivot.x, -corner.y - size.y * (1 - c.pivot.y));
                at += column ? size.y : size.x;
            }
        }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1, preferredHeight = -1;
    }

    /// <summary>
    /// This has no behaviour here. Unity's ContentSizeFitter resizes its RectTransform to the
    /// content's preferred size.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both methods do nothing here. Unity rebuilds the layout immediately or at the next
        /// layout pass, and any size a caller reads afterwards reflects that rebuild.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
