/*
 * A cursor-following tooltip for deploying a wizard that stays visible only on frames when
 * ShowTooltip is called. It flips its corner so it stays inside its parent rectangle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Controls;
using Wizards.People;

namespace Wizards.UI
{
    public class DeployTooltip : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI text;

        RectTransform rectTra;

        bool showNextFrame;

        void Awake()
        {
            rectTra = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Has an effect only when the click priority check for issuing orders passes. The text
        /// turns green on success and white otherwise.
        /// </summary>
        public void ShowTooltip(Person _wizard, string _label, bool _success)
        {
            if (Managers.ClickPriority.Check(ClickPriority.issueOrderPriority))
            {
                icon.sprite = _wizard.classSO.classPanelImage;
                text.text = _label;
                text.color = _success ? Color.green : Color.white;

                gameObject.SetActive(true);
                // LateUpdate consumes this flag, so callers must call ShowTooltip every frame to
                // keep the tooltip up.
                showNextFrame = true;
            }
        }

        void LateUpdate()
        {
            if (showNextFrame) { showNextFrame = false; }
            else { gameObject.SetActive(false); }

            RectTransform _rect = rectTra.parent as RectTransform;
            Vector2 _localPos;
            // A null camera makes the cursor conversion work in screen-space-overlay terms.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, Managers.Input.CursorPosition, null, out _localPos);

            // By default the top-left corner sits at the cursor, so the tooltip extends right and
            // down.
            Vector2 _tooltipPivot = new Vector2(0f, 1f);

            // Flips to the opposite corner on overflow. Example: cursor x 900, width 120 and
            // parent xMax 960 give 1020 > 960, so the pivot's x becomes 1 and the tooltip extends
            // left.
            if (_localPos.x + rectTra.rect.width > _rect.rect.xMax) { _tooltipPivot.x = 1f; }
            if (_localPos.y - rectTra.rect.height < _rect.rect.yMin) { _tooltipPivot.y = 0f; }

            rectTra.pivot = _tooltipPivot;
            rectTra.localPosition = _localPos;
        }
    }
}
