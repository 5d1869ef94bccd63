/*
 * Lists the names of LevelObjective types known to a ClassNameFactory and builds objectives from
 * those names, which is how saved objective lists become objects again. Names can hide the
 * developer-only types in DeveloperOnlyNames. Both entry points create the factory on first use,
 * so either one may be called first.
 */
using System.Collections.Generic;
using System.Linq;
using Wizards.Instructions;

namespace Wizards.LevelBuilding
{
    public static class LevelObjectiveFactory
    {
        /// <summary>
        /// Created on the first call to Names or CreateLevelObjective, not when the type loads.
        /// </summary>
        private static ClassNameFactory<LevelObjective> factory;

        public static IEnumerable<string> Names(bool _includeDevOnly)
        {
            if (factory == null)
                factory = new ClassNameFactory<LevelObjective>();

            if (_includeDevOnly)
            {
                return factory.Names.Sort();
            }
            else
            {
                // Matches exact type names against the typeof(...).Name entries in
                // DeveloperOnlyNames, then passes the rest through Sort.
                return factory.Names.Where(n => !DeveloperOnlyNames.Contains(n)).Sort();
            }
        }

        public static LevelObjective CreateLevelObjective(string _name)
        {
            if (factory == null)
                factory = new ClassNameFactory<LevelObjective>();

            return factory.CreateInstance(_name);
        }

        /// <summary>
        /// Type names left out of Names unless developer-only names are requested.
        /// CreateLevelObjective does not check this set, so these types can still be built by name.
        /// </summary>
        private static HashSet<string> DeveloperOnlyNames = new HashSet<string>()
        {
            typeof(AllWizardsAliveUntilObjectivesComplete).Name,
            typeof(AmbushKillLiveOnce).Name,
            typeof(BomberReachLocation).Name,
            typeof(BomberReachSafety).Name,
            typeof(BurnTheStashDummyObjective).Name,
            typeof(CrossLevelDivideObjective).Name,
            typeof(DeadDropObjective).Name,
            typeof(DeathsDoorBanksObjective).Name,
            typeof(DefeatSiegeClericObjective).Name,
            typeof(DropTheStashDummyObjective).Name,
            typeof(FinaleDefeatLiv).Name,
            typeof(FinaleDrainLivMana).Name,
            typeof(FinaleKillLivOnce).Name,
            typeof(ReachGreenZoneAfterBombPlaced).Name,
            typeof(ResurrectDruidObjective).Name, 
            typeof(UseLaptopWithHintObjective).Name
        };
    }
}
