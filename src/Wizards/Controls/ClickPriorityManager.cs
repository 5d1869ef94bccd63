using UnityEngine;

namespace Wizards.Controls
{
    /// <summary>
    /// Arbitrates clicks between screen elements: each frame the highest requested ClickPriority
    /// wins, and the winner is only visible the following frame.
    /// </summary>
    public class ClickPriorityManager : MonoBehaviour
    {
        // Signals are set in Update()
        // At the end of Update() Check state enum is assigned the signal
        // Other classes can then Check the state enum

        ClickPriority currentClickPrioritySignal;
        ClickPriority currentClickPriorityState;
        public ClickPriority Current { get { return currentClickPriorityState; } }


        // For more than one priority at the same level, use Check state after an earlier class has successfully Requested

        public bool Request(ClickPriority _priority)
        {
            // Keeps the highest priority requested this frame; equal priorities also write, which
            // leaves the value unchanged.
            if (_priority >= currentClickPrioritySignal) currentClickPrioritySignal = _priority;
            // Compares against last frame's winner, so a first Request never succeeds in the same
            // frame it is made.
            return currentClickPriorityState == _priority;
        }

        public bool Check(ClickPriority _priority)
        {
            return _priority >= currentClickPriorityState;
        }

        public void LateUpdate()
        {
            // Publishes this frame's winning signal as the state that Request, Check and Current
            // read next frame.
            currentClickPriorityState = currentClickPrioritySignal;
            Dev.Log("ClickPriorityState", currentClickPriorityState);
            // The signal is cleared only once none of the three click controls is held or just
            // released, so a held click keeps its winner.
            if (!Managers.Input.ControlIsPressed("MenuSelect") && !Managers.Input.ControlUp("MenuSelect")
            && !Managers.Input.ControlIsPressed("MenuClick") && !Managers.Input.ControlUp("MenuClick")
            && !Managers.Input.ControlIsPressed("Select") && !Managers.Input.ControlUp("Select"))
                currentClickPrioritySignal = ClickPriority.nullPriority;
        }

        public bool CurrentlyDraggingSomething()
        {
            return currentClickPriorityState >= ClickPriority.alreadyDraggingPriority;
        }

        /// <summary>
        /// Returns true while the caller's flag is set, it still holds the dragging priority and a
        /// click control is held; clears the flag once it wins but no control is held.
        /// </summary>
        public bool GetDraggingState(ref bool thisBool)
        {
            if (thisBool)
            {
                if (Managers.ClickPriority.Request(ClickPriority.alreadyDraggingPriority))
                {
                    if (Managers.Input.ControlIsPressed("MenuSelect")
                        || Managers.Input.ControlIsPressed("MenuClick")
                        || Managers.Input.ControlIsPressed("Select"))
                        return true;
                    thisBool = false;
                }
            }

            return false;
        }
    }

}
