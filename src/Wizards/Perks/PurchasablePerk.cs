/*
 * A perk with a purchase cost and a set of prerequisite character perks.
 */
using System.Collections.Generic;

namespace Wizards.Perks
{
    public interface PurchasablePerk
    {
        int PurchaseCost { get; }
        IEnumerable<CharacterPerk> Prerequisites { get; }
    }
}
