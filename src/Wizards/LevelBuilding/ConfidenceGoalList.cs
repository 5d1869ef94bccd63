/*
 * Typed objective list for confidence goals, stored under the "ConfidenceGoal" save key. Entries
 * are built through ConfidenceGoalFactory, and the list starts empty because CreateDefaultList
 * adds nothing.
 */
namespace Wizards.LevelBuilding
{
    public class ConfidenceGoalList : ObjectiveList<ConfidenceGoal>
    {
        protected override string saveKey => "ConfidenceGoal";

        protected override void CreateDefaultList()
        {
        }

        protected override ConfidenceGoal CreateObjectiveFromName(string _name)
        {
            return ConfidenceGoalFactory.CreateConfidenceGoal(_name);
        }

        public void Sort()
        {
            // Orders by the character enum's CompareTo, which compares underlying values.
            Sort((first, second) => first.character.CompareTo(second.character));
        }
        
        public static void PopulateProvingGroundsGoals(ConfidenceGoalList _list)
        {
            // Replaces any existing entries with one proving-grounds goal per playable character.
            _list.Clear();
        
            foreach (var name in Wizards.People.CharacterManager.PlayableCharacterList)
            {
                _list.Add(new ProvingGroundsCondidenceGoal(name));
            }
        }
    }
}
