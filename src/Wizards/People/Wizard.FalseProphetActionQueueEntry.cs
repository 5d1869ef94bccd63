/*
 * Drives one step of a false prophet's automated turn or its vanishing, as a queued action. It
 * holds the illusion wizard and a flag that picks which of the two Wizard methods to call.
 * PerformAction returns true when there is nothing left to do.
 */
using UnityEngine;
using Wizards.AI;

namespace Wizards.People
{
    public partial class Wizard
    {
        private struct FalseProphetActionQueueEntry : IActionQueueEntry
        {
            private readonly Wizard prophet;
            private readonly bool disappear;
            
            public FalseProphetActionQueueEntry(Wizard _prophet, bool _disappear)
            {
                prophet = _prophet;
                disappear = _disappear;
            }

            public bool PerformAction()
            {
                // The wizard may already be destroyed, no longer an illusion, or inactive. In that
                // case the entry reports itself finished without calling into it.
                if ( prophet != null && prophet.illusion && prophet.gameObject != null && prophet.gameObject.activeInHierarchy ) {
                    if (disappear) {
                        return prophet.FalseProphetDisappearAfterTurn();
                    } else {
                        return prophet.TakeFalseProphetTurn();
                    }
                }
                return true;
            }
        }
    }
}
