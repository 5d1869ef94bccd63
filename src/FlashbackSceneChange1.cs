/// <summary>
/// Reuses DialogSceneSwitcher unchanged, swapping its two scene objects when its tag arrives, under
/// its own component type.
/// </summary>
public class FlashbackSceneChange1 : DialogSceneSwitcher
{
}
