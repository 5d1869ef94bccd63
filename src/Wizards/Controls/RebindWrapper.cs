/*
 * Runs an interactive Input System rebind of one action for one device, accepting only controls
 * under that device's path. The constructor disables the action and starts one of three
 * operations: adding a new binding when the index is negative, stepping through each part of a
 * composite, or replacing a single binding. The caller polls WaitForRebind until it returns true;
 * it starts each next composite part in turn, then queues the action for saving and calls Dispose,
 * which cancels any unfinished operation and re-enables the action.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace Wizards.Controls
{
    public class RebindWrapper : IDisposable
    {
        private InputActionRebindingExtensions.RebindingOperation rebinding;
        private bool isComposite;
        private int rebindIndex;
        public string cancelPath { get; private set; } = "";
        public readonly InputManager.Device device;

        /// <summary>
        /// False once the operation completes, is cancelled or is disposed.
        /// </summary>
        public bool InProgress { get { return rebinding != null && rebinding.started && !rebinding.completed && !rebinding.canceled; } }
        public string ActionName { get { return rebinding?.action?.name; } }
        /// <summary>
        /// Reads -1 whenever no operation is running.
        /// </summary>
        public int Index { get { if (InProgress) return rebindIndex; else return -1; } }

        public RebindWrapper(InputAction _action, InputManager.Device _device, int _bindingIndex = -1)
        {
            var path = Managers.Input.DeviceToPath(_device);
            // The Input System does not allow rebinding an enabled action; Dispose enables it
            // again.
            _action.Disable();
            device = _device;
            if (_bindingIndex < 0)
            {
                isComposite = false;
                rebindIndex = -1;
                rebinding = _action.PerformInteractiveRebinding().
                    WithRebindAddingNewBinding().
                    WithControlsHavingToMatchPath(path).
                    WithExpectedControlType(_action.expectedControlType);
                rebinding = ConfigureCancelling(rebinding, Managers.Input.GamepadMode);
            }
            else if (_action.bindings[_bindingIndex].isComposite)
            {
                isComposite = true;
                // The composite header sits at the given index and its parts follow, so a 2D
                // vector composite at index 3 rebinds parts 4, 5, 6 and 7 in turn, each as a
                // Button.
                rebindIndex = _bindingIndex + 1;
                rebinding = _action.PerformInteractiveRebinding(rebindIndex).
                    WithControlsHavingToMatchPath(path).
                    WithExpectedControlType("Button");
                rebinding = ConfigureCancelling(rebinding, Managers.Input.GamepadMode);
            }
            else
            {
                isComposite = false;
                rebindIndex = _bindingIndex;
                rebinding = _action.PerformInteractiveRebinding(rebindIndex).
                    WithControlsHavingToMatchPath(path).
                    WithExpectedControlType(_action.expectedControlType);
                rebinding = ConfigureCancelling(rebinding, Managers.Input.GamepadMode);
            }

            rebinding.Start();
        }

        /// <summary>
        /// Cancel is Start in gamepad mode and Escape otherwise, with the other mode's cancel
        /// control and anyKey excluded from binding. Also sets cancelPath, so it runs for each new
        /// operation.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation ConfigureCancelling(InputActionRebindingExtensions.RebindingOperation _rebinding, bool _forGamepad)
        {
            if (_forGamepad)
            {
                cancelPath = "<Gamepad>/start";
                return _rebinding.WithCancelingThrough("<Gamepad>/start").
                    WithControlsExcluding("<Keyboard>/escape").
                    WithControlsExcluding("<Keyboard>/anyKey");
            }
            else
            {
                cancelPath = "<Keyboard>/escape";
                return _rebinding.WithCancelingThrough("<Keyboard>/escape").
                    WithControlsExcluding("<Gamepad>/start").
                    WithControlsExcluding("<Keyboard>/anyKey");
            }
        }

        public void Dispose()
        {
            if (rebinding != null)
            {
                var action = rebinding.action;
                // An unfinished operation is cancelled before disposal; the action is re-enabled
                // only if still disabled, and a second call does nothing.
                if (!rebinding.completed && !rebinding.canceled)
                    rebinding.Cancel();
                rebinding.Dispose();
                rebinding = null;
                if(!action.enabled)
                    action.Enable();
            }
        }

        /// <summary>
        /// Returns true once, when the whole rebind has finished; false while waiting, after
        /// starting a new part, and after disposal.
        /// </summary>
        public bool WaitForRebind()
        {
            if (rebinding != null)
            {
                // A cancelled part is handled like a completed one: composites go on to their next
                // part and the action is still queued for saving.
                if (rebinding.completed || rebinding.canceled)
                {
                    var action = rebinding.action;
                    var nextIndex = rebindIndex + 1;
                    // Continues while the next binding belongs to the same composite; stops at the
                    // last binding or at the first binding that is not a part.
                    if (isComposite && nextIndex < action.bindings.Count
                        && action.bindings[nextIndex].isPartOfComposite)
                    {
                        rebinding.Dispose();
                        rebindIndex = nextIndex;
                        // Later parts are started with the same path, control type and cancel
                        // settings as the first.
                        rebinding = action.PerformInteractiveRebinding(rebindIndex).
                            WithControlsHavingToMatchPath(Managers.Input.DeviceToPath(device)).
                            WithExpectedControlType("Button");
                        rebinding = ConfigureCancelling(rebinding, Managers.Input.GamepadMode);
                        rebinding.Start();
                        return false;
                    }

                    Managers.Input.AddControlToSaveList(action.name, device);
                    Dispose();
                    return true;
                }
            }
            return false;
        }
    }
}
