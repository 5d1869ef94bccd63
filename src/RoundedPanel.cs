using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel graphic with rounded corners and an optional border, used as the background of buttons,
/// bubbles and boxes. FadeAlpha scales the whole panel, fill and border, on top of their own
/// colours' alpha.
/// </summary>
public class RoundedPanel : MaskableGraphic
{
    public float cornerRadius = 8f;

    [SerializeField]
    private bool hasBorder;
    [SerializeField]
    private Color borderColor = Color.white;
    [SerializeField]
    private float borderWidth = 1f;
    [SerializeField, Range(0f, 1f)]
    private float fadeAlpha = 1f;

    public bool HasBorder { get { return hasBorder; } set { hasBorder = value; } }

    public Color BorderColor { get { return borderColor; } set { borderColor = value; } }

    public float BorderWidth { get { return borderWidth; } set { borderWidth = value; } }

    public float FadeAlpha { get { return fadeAlpha; } set { fadeAlpha = Mathf.Clamp01(value); } }
}
