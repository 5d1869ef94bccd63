/*
 * The ratings a player can give a perk. none is the default value.
 */
namespace Wizards.UI
{
    public enum PerkRatings
    {
        none,
        liked,
        loved,
        disliked
    }
}
