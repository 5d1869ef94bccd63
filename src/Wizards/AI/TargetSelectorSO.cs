using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.AI
{
    /// <summary>
    /// Chooses whom an enemy ability aims at, among the people it can hit from where its user
    /// stands. Each selector asset is set to one preference.
    /// </summary>
    [CreateAssetMenu(menuName = "AI/Target Selector")]
    public class TargetSelectorSO : ScriptableObject
    {
        public enum Preference { lowestHealth, closest, random }

        public Preference preference;

        /// <summary>
        /// Without candidates the user's hostile targets are used. Ties go to the closer person.
        /// Returns null when nobody can be hit.
        /// </summary>
        public Person FindBestTarget(Person _user, AbilitySO _ability, IEnumerable<Person> _candidates = null)
        {
            List<Person> targets = (_candidates ?? _user.GetHostileTargetsList(true))
                .Where(_person => _person != null && _person.Alive() && _ability.CanTargetPositionFrom(_person.gridPosition, _user.gridPosition))
                .ToList();
            if (targets.Count == 0)
            {
                return null;
            }

            switch (preference)
            {
                case Preference.random:
                    return Dev.GetRandomElementFromList(targets);
                case Preference.closest:
                    return targets.OrderBy(_person => GridPosition.Distance(_person.gridPosition, _user.gridPosition)).First();
                default:
                    return targets.OrderBy(_person => _person.currentHealth)
                        .ThenBy(_person => GridPosition.Distance(_person.gridPosition, _user.gridPosition)).First();
            }
        }
    }
}
