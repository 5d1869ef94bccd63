/*
 * Reuses SaveAlliesGoal unchanged but attributes it to the NecroMedic character.
 */
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class SaveAlliesBanksGoal : SaveAlliesGoal
    {
        public override CharacterNames character => CharacterNames.NecroMedic;
    }
}
