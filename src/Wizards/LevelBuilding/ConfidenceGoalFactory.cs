/*
 * Resolves saved goal names to ConfidenceGoal instances. A lazily created ClassNameFactory builds
 * ordinary subclasses by type name. Proving-grounds and survive-turns goals exist once per
 * character, so their listed names are per-character save names rather than bare type names. For
 * those, CreateConfidenceGoal falls back to their CreateFromSaveName parsers, and a name that
 * matches nothing yields null.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public static class ConfidenceGoalFactory
    {
        static ClassNameFactory<ConfidenceGoal> factory;
        public static IEnumerable<string> Names
        {
            get
            {
                if (factory == null)
                {
                    factory = new ClassNameFactory<ConfidenceGoal>();
                }
                // Drops the two base names and adds one save name per playable character for each,
                // such as SurviveTurnsConfidenceGoal followed by a character enum name.
                return factory.Names.Except(ProvingGroundsCondidenceGoal.BaseName).Except(SurviveTurnsConfidenceGoal.BaseName).Union(ProvingGroundsCondidenceGoal.Names).Union(SurviveTurnsConfidenceGoal.Names);
            }
        }

        public static ConfidenceGoal CreateConfidenceGoal(string _name)
        {
            if (factory == null)
            {
                factory = new ClassNameFactory<ConfidenceGoal>();
            }

            // The proving-grounds type name is routed to the save-name parsers even though it
            // resolves as a type.
            if (factory.GetTypeFromName(_name) != null && _name != nameof(ProvingGroundsCondidenceGoal))
            {
                return factory.CreateInstance(_name);
            }

            ConfidenceGoal confidenceGoal = ProvingGroundsCondidenceGoal.CreateFromSaveName(_name);
            if (confidenceGoal == null)
            {
                confidenceGoal = SurviveTurnsConfidenceGoal.CreateFromSaveName(_name);
            }
            
            return confidenceGoal;
        }
    }
}
