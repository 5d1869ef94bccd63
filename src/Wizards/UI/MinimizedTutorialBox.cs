using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI {
    public class MinimizedTutorialBox : Button {

		public Image icon;
		public TMPro.TextMeshProUGUI title;

        public TutorialBox fullBox {
            get; private set;
        }

        public CommentaryPlayerBox playerBox {
            get; private set;
        }

        CanvasGroup canvasGroup;

        protected override void Awake() {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void SetFullBox(TutorialBox _fullBox) {

            fullBox = _fullBox;
            playerBox = null;
            icon.sprite = _fullBox.icon.sprite;
            icon.color = _fullBox.icon.color;
            title.text = _fullBox.title.text;
        }

        public void SetPlayerBox(CommentaryPlayerBox _fullBox) {

            playerBox = _fullBox;
            fullBox = null;
            icon.sprite = _fullBox.icon.sprite;
            icon.color = _fullBox.icon.color;
            title.text = _fullBox.title.text;
        }

        /// <summary>
        /// Does nothing beyond the base click when neither box is assigned.
        /// </summary>
        protected override void OnClicked() {
            base.OnClicked();
            
            if(fullBox != null) {

                fullBox.ShowTutorialBox();
            } else if(playerBox != null) {

                playerBox.ShowTutorialBox();
            }
        }

        /// <summary>
        /// Uses the CanvasGroup fetched in Awake.
        /// </summary>
        public void SetAlpha(float _alpha) {

            canvasGroup.alpha = _alpha;
        }
    }
}
