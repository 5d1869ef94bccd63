/*
 * Moves a virtual cursor with a stick and warps the native system mouse to follow it. While
 * enabled, OnInputUpdate runs after every Input System update: stick input moves the position at a
 * speed that ramps up along accelerationCurve, and once the stick is released, real mouse movement
 * hands the position back to the hardware cursor. NearestAnchor supplies the GamepadAnchor for
 * gamepad mode in menus, map, dialogue or title cards, and LockAnchor pins a chosen anchor for the
 * current and next frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace Wizards.Controls
{
    public class VirtualCursor : MonoBehaviour
    {
        public float initialSpeed;
        public float maxSpeed;

        public float accelerationTime;
        public AnimationCurve accelerationCurve;

        private Mouse systemMouse;
        public Vector2 position { get; private set; }

        private System.Action updateDelegate;
        private float currentSpeed;
        private float currentTime;
        private GamepadAnchor lockedAnchor;

        private void OnEnable()
        {
            var devices = InputSystem.devices;
            for(int i = 0; i < devices.Count; i++)
            {
                var device = devices[i];
                // Only a native mouse is used; with none found, systemMouse stays null and nothing
                // is warped.
                if (device.native)
                {
                    if(device is Mouse mouseDevice)
                    {
                        systemMouse = mouseDevice;
                        break;
                    }
                }
            }

            // Created once so OnDisable removes the same delegate instance it added.
            if (updateDelegate == null)
                updateDelegate = OnInputUpdate;

            InputSystem.onAfterUpdate += updateDelegate;
            // Starts at the screen centre, e.g. (960, 540) on 1920x1080.
            position = new Vector2(Screen.width / 2, Screen.height / 2);
            active = false;
            locked = false;
        }

        private void OnDisable()
        {
            if(updateDelegate != null)
                InputSystem.onAfterUpdate -= updateDelegate;
        }

        private FrameCache<GamepadAnchor> _achorCache;
        public GamepadAnchor NearestAnchor
        {
            get
            {
                if(_achorCache == null)
                {
                    _achorCache = new FrameCache<GamepadAnchor>(FindNearestAnchor);
                }

                return _achorCache.Value;
            }
        }

        public bool active { get; private set; }

        /// <summary>
        /// When true, stick input still ramps speed and marks the cursor active but does not move
        /// it.
        /// </summary>
        public bool locked;
        public GamepadAnchor FindNearestAnchor()
        {
            if (Managers.Input.GamepadMode)
            {
                if (Mode.AnyMenu() || Mode.Map() || Mode.Dialogue() || Mode.TitleCard())
                {
                    // A lock made this frame returns its anchor even when null, so LockAnchor()
                    // with no argument hides the anchor for that frame; a non-null lock also lasts
                    // one more frame. Locked at frame 50: returned on 50 and 51, released on 52.
                    if (lockedFrame == Time.frameCount)
                        return lockedAnchor;

                    if (lockedFrame >= Time.frameCount - 1 && lockedAnchor != null)
                        return lockedAnchor;

                    lockedAnchor = null;
                    return GamepadAnchor.NearestCursor();
                }
            }

            // Outside gamepad mode or those modes there is no anchor, and any lock is dropped.
            lockedAnchor = null;
            return null;
        }

        public void WarpTo(Vector2 _position)
        {
            position = _position;
            systemMouse?.WarpCursorPosition(position);
        }

        private int lockedFrame = -1;
        public void LockAnchor(GamepadAnchor _anchor = null)
        {
            lockedFrame = Time.frameCount;
            lockedAnchor = _anchor;
        }

        double lastUpdateTime = 0;
        public void OnInputUpdate()
        {
            Vector2 joystickValue = Managers.Input.VectorValue("VirtualCursor");
            
            if(Mode.AnyMenu() && joystickValue.sqrMagnitude <= 0)
            {
                joystickValue = Managers.Input.VectorValue("PanStick");
            }

            if (joystickValue.sqrMagnitude > 0)
            {
                // Idle updates refresh lastUpdateTime too, so the first moving update measures one
                // update, not the whole idle gap.
                double time = InputState.currentTime - lastUpdateTime;
                lastUpdateTime = InputState.currentTime;
                currentTime = (float)(currentTime + time);
                // With initialSpeed 200, maxSpeed 1000, accelerationTime 1 and a linear curve, 0.5
                // s of held input gives 600 pixels per second; past accelerationTime the ratio
                // stays at 1.
                currentSpeed = Mathf.Lerp(initialSpeed, maxSpeed, accelerationCurve.Evaluate(Mathf.Clamp01(currentTime / accelerationTime)));

                if (!locked)
                {
                    position += joystickValue * (float)(currentSpeed * time);
                    position = position.Clamp(Vector2.zero, new Vector2(Screen.width, Screen.height));
                    systemMouse?.WarpCursorPosition(position);
                }

                active = true;
            }
            else
            {
                lastUpdateTime = InputState.currentTime;
                currentSpeed = 0;
                currentTime = 0;
                float mouseMoved = systemMouse != null ? systemMouse.delta.ReadValue().magnitude : 0f;
                // Mouse movement with delta magnitude above 1 takes control back from the stick;
                // until then the position stays where the stick left it.
                if (active && mouseMoved > 1)
                    active = false;

                if(!active)
                    position = Managers.Input.CursorPosition;
            }
        }
    }

}
