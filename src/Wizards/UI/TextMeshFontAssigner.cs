/*
 * Gives a TextMeshProUGUI the replacement font that Managers.Font returns for the font it had at
 * Awake, or restores that original font when there is no replacement. ReassignFonts reapplies this
 * to every active assigner that FindObjectsOfType finds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    [DisallowMultipleComponent]
    public class TextMeshFontAssigner : MonoBehaviour
    {
        TextMeshProUGUI textMesh;
        TMP_FontAsset defaultFont;

        public static void ReassignFonts()
        {
            TextMeshFontAssigner[] fonts = FindObjectsOfType<TextMeshFontAssigner>();
            foreach(TextMeshFontAssigner font in fonts)
            {
                font.AssignFont();
            }
        }

        void Awake()
        {
            textMesh = GetComponent<TextMeshProUGUI>();
            // The Awake font stays the lookup key, so repeated reassignments always map from the
            // original and never from an earlier replacement.
            defaultFont = textMesh.font;
        }

        void Start()
        {
            AssignFont();
        }

        void OnEnable()
        {
            // On the first enable, Managers.Font may not exist yet; Start then does the
            // assignment.
            if(Managers.Font != null)
            {
                AssignFont();
            }
        }

        void AssignFont()
        {
            TMP_FontAsset font = Managers.Font.GetReplacementFont(defaultFont);
            if(font != null)
            {
                textMesh.font = font;
            }
            else
            {
                textMesh.font = defaultFont;
            }
        }
    }
}
