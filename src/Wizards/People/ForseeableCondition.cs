/*
 * A condition that reports its foreseen damage and is told when the foresee phase ends.
 */
namespace Wizards.People
{
    public interface ForseeableCondition
    {
        int forseenDamage { get; }
        void OnEndOfForeseePhase();
    }
}
