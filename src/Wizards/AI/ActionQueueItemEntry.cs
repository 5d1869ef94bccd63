/*
 * Wraps a bool-returning delegate as a queue entry; performing the entry invokes the delegate and
 * returns its result.
 */
using System;

namespace Wizards.AI
{
    public class ActionQueueItemEntry : IActionQueueEntry
    {
        private readonly Func<bool> action;

        public static ActionQueueItemEntry From(Func<bool> _action)
        {
            return new ActionQueueItemEntry(_action);
        }
        
        public ActionQueueItemEntry(Func<bool> _action)
        {
            action = _action;
        }
        
        public bool PerformAction()
        {
            // A null delegate throws only here, since construction does not check it.
            return action();
        }
    }
}
