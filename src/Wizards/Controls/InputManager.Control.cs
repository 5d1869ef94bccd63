/*
 * Adds to InputManager a nested class of string constants, each equal to its own name through
 * nameof. A control can therefore be named by the constant or by the same literal: CameraManager's
 * ControlIsPressed("CameraRotate") reads the same action as Control.CameraRotate.
 */
namespace Wizards.Controls
{
    public partial class InputManager
    {
        /// <summary>
        /// The names of the input actions that ControlManager reads ("Zoom" is read through the "Scroll" action).
        /// </summary>
        public static class Control
        {
            /// <summary>
            /// Renaming a constant also changes its string, and the new string must still match an
            /// action name the input system knows.
            /// </summary>
            public const string CameraReset = nameof(CameraReset);
            public const string CameraRotate = nameof(CameraRotate);
            public const string CameraRotationLock = nameof(CameraRotationLock);
            public const string CompleteMission = nameof(CompleteMission);
            public const string Deselect = nameof(Deselect);
            public const string EndTurn = nameof(EndTurn);
            public const string Escape = nameof(Escape);
            public const string Foresee = nameof(Foresee);
            public const string IssueOrder = nameof(IssueOrder);
            /// <summary>
            /// This is only an action's name. It is separate from the Mode.LevelEditor() check that
            /// CameraManager makes.
            /// </summary>
            public const string LevelEditor = nameof(LevelEditor);
            public const string MenuBack = nameof(MenuBack);
            public const string MenuOpen = nameof(MenuOpen);
            public const string Pan = nameof(Pan);
            public const string Pause = nameof(Pause);
            public const string RepeatLastAction = nameof(RepeatLastAction);
            public const string Rewind = nameof(Rewind);
            public const string Screenshot = nameof(Screenshot);
            public const string Select = nameof(Select);
            public const string SelectNextAbility = nameof(SelectNextAbility);
            public const string SelectNextWizard = nameof(SelectNextWizard);
            public const string SelectPrevAbility = nameof(SelectPrevAbility);
            public const string SelectPrevWizard = nameof(SelectPrevWizard);
            public const string SkipLevel = nameof(SkipLevel);
            public const string SlowMo = nameof(SlowMo);
            public const string ToggleUI = nameof(ToggleUI);
            public const string VirtualCursor = nameof(VirtualCursor);
            public const string Zoom = nameof(Zoom);
            public const string ZoomIn = nameof(ZoomIn);
            public const string ZoomOut = nameof(ZoomOut);
        }
    }
}
