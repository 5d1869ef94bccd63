/*
 * Two predicates over StageType: one says which types may go in a stage list, the other which
 * count as meta menu stages. Each of the four meta menu types is also in the allowed list.
 */
namespace Wizards.Stages
{
    public static class StageTypeExtensions
    {
        public static bool AllowedInStageList(this StageType _type)
        {
            // Thirteen types are accepted; any other StageType value returns false.
            return _type == StageType.Gameplay ||
                   _type == StageType.Dialog ||
                   _type == StageType.Perks ||
                   _type == StageType.Map ||
                   _type == StageType.MapCredits ||
                   _type == StageType.TitleCard ||
                   _type == StageType.Generated ||
                   _type == StageType.Scene ||
                   _type == StageType.MissionUnlock ||
                   _type == StageType.ChapterScreen ||
                   _type == StageType.ChatUnlock ||
                   _type == StageType.PerkUnlock ||
                   _type == StageType.PerkRatings;
        }

        /// <summary>
        /// Only these four types count as meta menu stages; every other type, including Gameplay and
        /// Dialog, returns false.
        /// </summary>
        public static bool IsMetaMenuStage(this StageType _type)
        {
            // The four cases fall through to a single return. A type added here would also need
            // adding to AllowedInStageList to keep meta menu stages a subset of the allowed list.
            switch (_type)
            {
                case StageType.Perks:
                case StageType.Map:
                case StageType.MissionUnlock:
                case StageType.ChatUnlock:
                    return true;
            }

            return false;
        }
    }
}
