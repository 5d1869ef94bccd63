/// <summary>
/// Gamepad cursor anchor over a mission polaroid, so the polaroid counts as hovered when the
/// virtual cursor snaps to it.
/// </summary>
public class MissionPolaroidGamepadAnchor : GamepadAnchor
{
    public MissionPolaroid polaroid { get; private set; }

    protected override void AssignRectTransform()
    {
        polaroid = GetComponentInParent<MissionPolaroid>();
        myRectTra = polaroid.GetComponent<UnityEngine.RectTransform>();
    }
}
