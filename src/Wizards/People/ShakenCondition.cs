/*
 * A turn-limited condition whose count is the number of turns left. Adding it logs the duration
 * and shows a negative annotation, and each end of turn takes one away and logs what remains.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/ShakenCondition")]
    public class ShakenCondition : Condition
    {
        public ShakenCondition()
        {
        }

        /// <summary>
        /// Lets the duration be set at construction instead of through a later count change.
        /// </summary>
        public ShakenCondition(int _turns)
        {
            SetCountTo(_turns);
        }

        public override void OnStartOfTurn()
        {
            base.OnStartOfTurn();
            
        }

        // Condition overrides
        public override void OnAdd()
        {
            base.OnAdd();

            Managers.Events.Log(owner.displayName, "is", displayName, "for", Dev.CountStringPluralised(count, "turn"));
            Managers.UI.ShowAnnotation(owner, "Liv is Shaken by self-doubt this turn", Managers.StatusItems["Shaken"], Sentiment.negative);

        }

        public override void OnEndOfTurn()
        {
            base.OnEndOfTurn();
            
            ChangeCountBy(-1);

            // Nothing is logged at zero; e.g. a duration of 2 logs "1 more turn" after the first
            // end of turn.
            if (count > 0)
            {
                Managers.Events.Log(owner.displayName, "is", displayName, "for", Dev.CountStringPluralised(count, "more turn"));
            }
        }
    }
}
