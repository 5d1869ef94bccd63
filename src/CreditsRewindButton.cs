/// <summary>
/// While hovered with MenuClick or MenuSelect held, each hover call steps the linked
/// CreditsScroller back, or forward if fastForwardInstead is set. On anchor hover it first locks
/// the virtual cursor to the child GamepadAnchor.
/// </summary>
public class CreditsRewindButton : Button {

    public CreditsScroller credits;
    public bool fastForwardInstead;

    protected override void OnHover(bool _anchorHovering) {
        base.OnHover(_anchorHovering);
        if (Managers.Input.ControlIsPressed("MenuClick") || Managers.Input.ControlIsPressed("MenuSelect")) {
            if (_anchorHovering) {
                GamepadAnchor anchor = GetComponentInChildren<GamepadAnchor>();
                Managers.VirtualCursor.LockAnchor(anchor);
            }
            if (fastForwardInstead) {
                credits.FastForward();
            } else {
                credits.Rewind();
            }
        }
    }
}
