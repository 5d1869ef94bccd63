/*
 * A perk that supplies a message for when it is acquired.
 */
namespace Wizards.Perks
{
    public interface ProgressPerk
    {
        string AcquireMessage { get; }
    }
}
