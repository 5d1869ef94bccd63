/// <summary>
/// Imported with using static by Map.cs, which reads no member of it.
/// </summary>
public static class WierdButton
{
}
