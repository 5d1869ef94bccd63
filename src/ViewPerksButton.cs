/*
 * Fills a perk button with a class's portrait, colour and name, and shows hold progress by
 * stretching the glow horizontally.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Wizards.People;
 
public class ViewPerksButton : MonoBehaviour
{
    public Image portrait;
    public TextMeshProUGUI text;
    public Image glow;
    public Transform veil;
 
    public void SetClass (ClassData _class)
    {
        portrait.sprite = _class.classPanelImage;
        
        // The glow keeps its own alpha and takes only the RGB of the class colour.
        float alpha = glow.color.a;
        glow.color = _class.signatureColour.WithChangedAlpha(alpha);
        text.color = _class.signatureColour;
        text.SetText(_class.personalName);
    }
 
    public void SetProgress(float _progress)
    {
        Dev.Log("PerkHold", "_progress= " + _progress);
        // Progress is clamped to the range 0 to 1, so 1.4 gives full width.
        glow.transform.localScale = Vector3.one.WithChangedX(Mathf.Clamp01(_progress));
    }
 
}
