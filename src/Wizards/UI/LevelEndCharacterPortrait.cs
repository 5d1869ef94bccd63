/*
 * Shows a character's portrait and confidence total at level end. SetCharacter records the
 * character's points as a baseline, and each frame Update compares the live total with it,
 * revealing a "+N Confidence!" panel and the new total once points rise. SetCharacter has to run
 * before Update has a real character to read.
 */
using Wizards.People;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
    public class LevelEndCharacterPortrait : TimedAppearance
    {
        [Header("Character Portrait")]
        public Image image;
        public Image confidencePointIcon;
        public TextMeshProUGUI confidencePoints;
        public GameObject newPointsPanel;
        public GameObject pointsTotalCountObject;
        public TextMeshProUGUI newPointsText;

        CharacterNames character;
        int initialConfidencePoints;

        public void SetCharacter( CharacterNames _name )
        {
            character = _name;
            // Baseline for the gain shown in Update; later increases are measured against this
            // value.
            initialConfidencePoints = Managers.ConfidencePoints.GetPoints(_name);

            var data = Managers.Characters.GetClassData(_name);
            image.sprite = data.classPanelImage;
            confidencePointIcon.color = data.signatureColour;
            confidencePoints.text = Managers.ConfidencePoints.GetPoints(_name).ToString();

            // Hide goal completion panel by default
            newPointsPanel.SetActive(false);
        }

        void Update()
        {
            var points = Managers.ConfidencePoints.GetPoints(character);
            // The total counter is hidden while the character has zero points.
            pointsTotalCountObject.SetActive(points>0);

            if ( points>initialConfidencePoints )
            {
                var col = Managers.Characters.GetClassData(character).signatureColour;
                // With a baseline of 2 and a current total of 5 this reads "+3 Confidence!", with
                // the word tinted in the signature colour as a six-digit RGB hex string.
                newPointsText.text = string.Format("+{0} <color=#{1}>Confidence!</color>", (points-initialConfidencePoints), UnityEngine.ColorUtility.ToHtmlStringRGB(col));
                newPointsPanel.SetActive(true);
                confidencePoints.text = points.ToString();
            }
        }
    }
}
