/*
 * Defines the surface that drives an Ink conversation on screen. Lines, stage directions and
 * choices are added as speech bubbles. Choices can be selected, cleared or previewed. Bubbles can
 * be removed one at a time, rewound to a count or cleared together.
 */
using Ink.Runtime;
using UnityEngine;

namespace Wizards.Dialog
{
    public interface IConversationCanvas
    {
        GameObject gameObject { get; }
        bool CanvasEnabled { get; set; }
        bool ClickToEnd { get; }
        bool PreviewPlayerChoices { get; }

        string PlayerTag { get; }

        string NonPlayerTag { get; }

        Color? PlayerSpeechColor { get; }

        bool ShowingChoices { get; }

        int SpeechBubbleCount { get; }

        bool DialogIsScrolled { get; }

        void AddLine(string _line, string _speakerTag, bool _instant, bool _preview, bool _radio, SpeechBubble.TextSpeed _textSpeed);
        void AddStageDirection(string _line, string _speakerTag, bool _center = false);
        /// <summary>
        /// The caller passes in the click and hover delegates, so the canvas reports selection and
        /// hover back through them instead of returning a result.
        /// </summary>
        void AddChoice(Choice _choice, DialogChoiceButton.OnClickChoice selectChoice, DialogChoiceButton.OnHoverChoice hoverChoice, string _speakerTag = null, bool moveOn = false);

        void RemoveLatestBubble();

        void ClearAllSpeechBubbles();

        void SelectChoice(int _index);
        void ClearChoices();

        void MoveMouseOutOfChoices();

        void RewindToCount(int _count);

        void ShowClickPrompt(bool _show);

        void UpdateScrolling();

        void ResetScroll();

        void AddHeight(float _height);

        bool ValidSpeakerTag(string _tag);

        void DestroyCanvas();
    }
}
