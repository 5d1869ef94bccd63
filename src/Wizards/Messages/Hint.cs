namespace Wizards.Messages
{
    /// <summary>
    /// A hint message. Objectives with a hint button alias it, but nothing in the game reads a
    /// member of it.
    /// </summary>
    public class Hint
    {
    }

    /// <summary>
    /// What makes a hint show. Aliased beside Hint, likewise with no member read.
    /// </summary>
    public class HintTrigger
    {
    }
}
