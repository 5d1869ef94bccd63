/// <summary>
/// Text shown to the player, by key. Only named by an alias in FeedbackURLButton; nothing in the
/// game reads a member of it.
/// </summary>
public static class LocalizedStrings
{
}
