/*
 * Holds one sprite per gamepad control in an editor-made asset and turns them into a lookup keyed
 * by lowercase control names, so other code can find the icon for a control by name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Wizards.Controls
{
    /// <summary>
    /// Makes instances creatable from Unity's Create menu as project assets whose sprites are set
    /// in the Inspector.
    /// </summary>
    [CreateAssetMenu]
    public class GamepadSpriteMap : ScriptableObject
    {
        [Header("Face Buttons")]
        public Sprite buttonNorth;
        public Sprite buttonSouth;
        public Sprite buttonEast;
        public Sprite buttonWest;
        public Sprite startButton;
        public Sprite selectButton;

        [Header("DPad")]
        public Sprite dpad;
        public Sprite dpadUp;
        public Sprite dpadDown;
        public Sprite dpadLeft;
        public Sprite dpadRight;

        [Header("Sticks")]
        public Sprite leftStick;
        public Sprite leftStickButton;
        public Sprite rightStick;
        public Sprite rightStickButton;

        [Header("Shoulder Buttons")]
        public Sprite leftShoulder;
        public Sprite leftTrigger;
        public Sprite rightShoulder;
        public Sprite rightTrigger;

        /// <summary>
        /// Builds a fresh dictionary on each call, so a caller's changes do not carry over; a
        /// sprite left unassigned still gets its key, with a null value.
        /// </summary>
        public Dictionary<string, Sprite> GetSpriteMap()
        {
            // Keys use the default case-sensitive comparer, so "dpad/up" finds dpadUp but
            // "DPad/Up" finds nothing.
            var map = new Dictionary<string, Sprite>
            {
                {"buttonnorth", buttonNorth},
                {"buttonsouth", buttonSouth},
                {"buttoneast", buttonEast},
                {"buttonwest", buttonWest},

                {"start", startButton},
                {"select", selectButton},

                {"dpad", dpad},
                {"dpad/up", dpadUp},
                {"dpad/down", dpadDown},
                {"dpad/left", dpadLeft},
                {"dpad/right", dpadRight},

                {"leftstick", leftStick},
                {"leftstickpress", leftStickButton},
                {"rightstick", rightStick},
                {"rightstickpress", rightStickButton},

                {"leftshoulder", leftShoulder},
                {"lefttrigger", leftTrigger},
                {"rightshoulder", rightShoulder},
                {"righttrigger", rightTrigger}
            };

            return map;
        }
    }
}
