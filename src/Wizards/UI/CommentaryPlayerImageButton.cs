/*
 * An image button in the commentary player that asks the player panel to toggle its sprite and
 * labels itself "Show Image n" or "Hide Image n" to match what the panel currently displays.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class CommentaryPlayerImageButton : CommentaryPlayerButton
    {
        Sprite mySprite;
        CommentaryPlayerBox player;
        int myNumber;

        /// <summary>
        /// Must run before the first click or Update, since both use player.
        /// </summary>
        public void Initialize(Sprite _mySprite, int _myNumber, CommentaryPlayerBox _player)
        {
            mySprite = _mySprite;
            myNumber = _myNumber;
            player = _player;
        }

        protected override void OnClicked()
        {
            PlayClickSound();

            player.ImageButtonClicked(mySprite);
        }

        protected override void Update()
        {
            base.Update();

            // Compares against the panel's current sprite each frame, so the label flips as soon
            // as any button changes the shown image.
            myText.text = string.Format("{0} Image {1}", (player.currentImage == mySprite) ? "Hide" : "Show", myNumber);
        }
    }
}
