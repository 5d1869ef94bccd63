/// <summary>
/// Something in the level that shows the info panel while the cursor is over it.
/// </summary>
public interface InfoPanelMouseOver
{
    void ShowInfoPanel();
}
