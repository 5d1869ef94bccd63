/// <summary>
/// How an annotation reads for the player: good news, bad news, or neither.
/// </summary>
public enum Sentiment
{
    positive,
    negative,
    neutral
}
