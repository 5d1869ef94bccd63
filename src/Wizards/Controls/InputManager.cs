/*
 * Builds two Unity Input System action maps when the component wakes: a fixed map of bindings that
 * never change and a standard map of actions the player can rebind, recording a display name for
 * each action along the way. Game code asks about input by action name through ControlIsPressed,
 * ControlDown, ControlUp, AxisValue and VectorValue. Lookups try the fixed map first and then the
 * standard map, and the pressed/down/up checks drop mouse input while the cursor is off screen and
 * keyboard input while text entry has focus. Interactive rebinding runs through a RebindWrapper
 * that Update polls, while preset click and stick modes apply binding overrides directly. The
 * toSave set records which action/device pairs differ from their defaults, so SaveData writes only
 * those as "action:path" strings and LoadData turns them back into overrides or extra bindings.
 */
using System.Collections.Generic;
using Wizards.SaveSystem;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Wizards.UI;

namespace Wizards.Controls
{
    public partial class InputManager : SaveOptionsBehaviour, ISaveableComponent
    {
        /// <summary>
        /// Value-type key for one action's binding on one device, used as the element of toSave so
        /// that marking the same pair twice keeps a single entry.
        /// </summary>
        private readonly struct ControlKey : IEquatable<ControlKey>
        {
            public readonly string actionName;
            public readonly Device device;

            public ControlKey(string _actionName, Device _device)
            {
                actionName = _actionName;
                device = _device;
            }

            public override string ToString()
            {
                return $"{actionName}:{device}";
            }

            public override bool Equals(object obj) => obj is ControlKey other && Equals(other);
            /// <summary>
            /// Equality is ordinal string equality on the name plus the device, so a fresh key
            /// built from the same literals (as in SetClickMode's Remove calls) finds the stored
            /// one.
            /// </summary>
            public bool Equals(ControlKey other) => actionName == other.actionName && device == other.device;

            public override int GetHashCode()
            {
                // Combines both fields in the same way Equals compares them; unchecked lets the
                // multiplications wrap on overflow instead of throwing in a checked build.
                unchecked
                {
                    var hashCode = 362830639;
                    hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(actionName);
                    hashCode = (hashCode * -1521134295) + device.GetHashCode();
                    return hashCode;
                }
            }

            public static bool operator ==(ControlKey left, ControlKey right) => left.Equals(right);
            public static bool operator !=(ControlKey left, ControlKey right) => !(left == right);
        }
        
        /// <summary>
        /// The custom values come back from GetClickMode and GetStickMode when the current bindings
        /// match no preset; passing them to SetClickMode or SetStickMode only logs an error.
        /// </summary>
        public enum ClickMode {rightOrders, leftDeselect, leftOrders, custom};
        public enum Device {Mouse, Keyboard, Gamepad};
        public enum StickMode {leftCursor, rightCursor, custom};
        /// <summary>
        /// Inspector-assigned sprite sets; Awake turns them into the lookup dictionaries below,
        /// which GetPathSprite reads.
        /// </summary>
        public KeyboardSpriteMap keyboardSprites;
        public GamepadSpriteMap gamepadSprites;
        public Sprite leftMouseSprite;
        public Sprite rightMouseSprite;
        public Sprite middleMouseSprite;

        /// <summary>
        /// Looked up with the lowercased control part of a binding path, e.g. "leftbracket" for
        /// "&lt;Keyboard&gt;/leftBracket", so only lowercase keys here can match.
        /// </summary>
        private Dictionary<string, Sprite> keyboardSpriteMap;
        private Dictionary<string, Sprite> gamepadSpriteMap;
        
        /// <summary>
        /// The fixed map is never overridden; SetClickMode, SetStickMode, RebindControl and
        /// ResetControls all act on the standard map.
        /// </summary>
        private InputActionMap immutableActionMap;
        private InputActionMap standardActionMap;
        /// <summary>
        /// Action name to display name; only the first display name registered for a name is kept.
        /// </summary>
        private Dictionary<string, string> displayNameMap;
        /// <summary>
        /// Action/device pairs whose binding is written out by SaveData; pairs left at their
        /// defaults are kept out so nothing is saved for them.
        /// </summary>
        private HashSet<ControlKey> toSave = new HashSet<ControlKey>();
        /// <summary>
        /// Set by RebindControl and cleared by Update once the rebind finishes; while it is set,
        /// MenuBack resolves to no action.
        /// </summary>
        private RebindWrapper rebindInProgress;
        /// <summary>
        /// Updated only when ControlIsPressed or ControlDown return true, and read by GamepadMode
        /// to tell which device the player used last.
        /// </summary>
        private InputControl lastPressedControl;
        /// <summary>
        /// MenuClickPath also serves as Select's default binding, and DeveloperModePath is shared
        /// by two composites that differ only in their modifier key.
        /// </summary>
        public static readonly string MenuClickPath = "<Mouse>/leftButton";
        public static readonly string DeveloperModePath = "<Keyboard>/g";
        public static readonly string ErrorConsolePath = "<Keyboard>/1";

        public override bool LocalOptions => true;

        /// <summary>
        /// Prefers the virtual cursor when it is active, otherwise reads the real mouse with z set
        /// to 0, and returns Dev.nullVector when there is no mouse; the setter warps whichever of
        /// the two is in use and does nothing when neither exists.
        /// </summary>
        public static Vector3 MousePosition
        {
            get
            {
                if (Managers.VirtualCursor.active)
                {
                    return Managers.VirtualCursor.position;
                }
                var vector2Control = Mouse.current?.position;
                if (vector2Control != null)
                {
                    return new Vector3(vector2Control.x.ReadValue(), vector2Control.y.ReadValue(), 0f);
                }
                return Dev.nullVector;
            }
            set
            {
                if (Managers.VirtualCursor.active)
                {
                    Managers.VirtualCursor.WarpTo(value);
                }
                else if(Mouse.current != null) {
                    Mouse.current.WarpCursorPosition(value);
                }
            }
        }

        /// <summary>
        /// True when the last pressed control came from a gamepad, when the virtual cursor is
        /// active, or when running on a Steam Deck, so any one of these is enough.
        /// </summary>
        public bool GamepadMode
        {
            get
            {
                return (lastPressedControl != null && InputControlPath.MatchesPrefix(DeviceToPath(Device.Gamepad), lastPressedControl))
                    || Managers.VirtualCursor.active
                    || Managers.Steam.RunningOnSteamdeck;
            }
        }

        public Vector3 CursorPosition => MousePosition;

        public Vector2 MoveVector => GetActionForInput("Move").ReadValue<Vector2>();

        /// <summary>
        /// The stick takes priority once its squared length passes 0.1 (a length of about 0.32);
        /// below that the four pan key actions build a vector instead.
        /// </summary>
        public Vector2 PanStickVector
        {
            get
            {
                var vector = GetActionForInput("PanStick").ReadValue<Vector2>();
                if (vector.sqrMagnitude > 0.1f)
                {
                    return vector;
                }
                var vector2 = new Vector2();
                // Up wins over down and right wins over left when both of a pair are held, so each
                // axis ends up as -1, 0 or 1.
                if (ControlIsPressed("PanUp"))
                {
                    vector2.y = 1;
                }
                else if (ControlIsPressed("PanDown"))
                {
                    vector2.y = -1;
                }
                if (ControlIsPressed("PanRight"))
                {
                    vector2.x = 1;
                }
                else if (ControlIsPressed("PanLeft"))
                {
                    vector2.x = -1;
                }
                // A single key gives a squared length of 1, so this test only tells "some key
                // held" from "none"; two keys give (1,1) with length about 1.41, which the clamp
                // scales to about (0.71,0.71).
                if (vector2.sqrMagnitude > 0.1f)
                {
                    return Vector2.ClampMagnitude(vector2, 1);
                }
                return Vector2.zero;
            }
        }
        
        /// <summary>
        /// Lists only the standard map, so fixed actions never show up as rebindable controls.
        /// </summary>
        public IEnumerable<string> ControlNames => standardActionMap.actions.Select(a => a.name);
        public bool RebindInProgress => rebindInProgress != null && rebindInProgress.InProgress;
        /// <summary>
        /// With no rebind running the name is null, which GetActionDisplayName turns into "&lt;no
        /// action&gt;".
        /// </summary>
        public string RebindName => GetActionDisplayName(rebindInProgress?.ActionName);
        public string RebindDevice => rebindInProgress?.device.ToString();
        /// <summary>
        /// -1 signals that no rebind is running.
        /// </summary>
        public int RebindIndex => rebindInProgress?.Index ?? -1;
        public Sprite CancelRebindSprite => rebindInProgress is null ? null : GetPathSprite(rebindInProgress.cancelPath);

        /// <summary>
        /// Checks effectivePath, so a click mode override counts; any binding on IssueOrder that
        /// matches the mouse button makes this true.
        /// </summary>
        public bool RightClickIssueOrder => GetAction("IssueOrder").bindings.Any(b => InputControlPath.Matches(b.effectivePath, Mouse.current.rightButton));
        public bool LeftClickIssueOrder => GetAction("IssueOrder").bindings.Any(b => InputControlPath.Matches(b.effectivePath, Mouse.current.leftButton));
        
        [NonSerialized]
        public bool endTurnConfirm = true;
        [NonSerialized]
        public bool skipDialogConfirm = true;

        /// <summary>
        /// displayNameMap has to exist before the maps are built, because AddAction writes into it;
        /// the sprite dictionaries are built from the inspector assets after that.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            displayNameMap = new Dictionary<string, string>();
            lastPressedControl = null;
            CreateImmutableActions();
            CreateStandardActions();
            keyboardSpriteMap = keyboardSprites.GetSpriteMap();
            gamepadSpriteMap = gamepadSprites.GetSpriteMap();
        }

        /// <summary>
        /// Actions default to PassThrough unless a type is given; the ButtonWithOneModifier
        /// composites only fire while the modifier is held together with the button.
        /// </summary>
        private void CreateImmutableActions()
        {
            immutableActionMap = new InputActionMap("ImmutableActionMap");
            AddImmutableAction("MenuClick", "Menu Click", _binding: MenuClickPath);
            AddImmutableAction("Escape", "Escape", _binding: "<Keyboard>/escape");
            // The AxisDeadzone processor reads scroll values below 0.3 in magnitude as 0;
            // AxisValue("Zoom") is redirected here.
            AddImmutableAction("Scroll", _binding: "<Mouse>/scroll/y", _processors: "AxisDeadzone(min=0.3,max=1)");
            AddImmutableAction("Submit", _binding: "<Keyboard>/enter");
            // AddBinding on the returned action adds a second binding, so either key triggers the
            // action.
            AddImmutableAction("SkipDialogLine", _binding: "<Keyboard>/enter").AddBinding("<Keyboard>/space");
            AddImmutableAction("UndoConnection", "Undo Connection", _binding: "<Mouse>/rightButton").AddBinding("<Gamepad>/buttonEast");
            AddImmutableAction("CreditsPlayPause", "Play/Pause Credits", _binding: "<Mouse>/leftButton").AddBinding("<Gamepad>/buttonWest");
            // The four arrow keys combine into one Vector2, which MoveVector reads.
            AddImmutableAction("Move").AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow")
                .With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow")
                .With("Right", "<Keyboard>/rightArrow");
            AddImmutableAction("ToggleDevMode", _actionType: InputActionType.Button).AddCompositeBinding("ButtonWithOneModifier")
                .With("Modifier", "<Keyboard>/ctrl")
                .With("Button", DeveloperModePath);
            AddImmutableAction("ToggleDevConsole", _actionType: InputActionType.Button).AddCompositeBinding("ButtonWithOneModifier")
                .With("Modifier", "<Keyboard>/shift")
                .With("Button", DeveloperModePath);
            AddImmutableAction("ToggleErrorWarning", _actionType: InputActionType.Button).AddCompositeBinding("ButtonWithOneModifier")
                .With("Modifier", "<Keyboard>/shift")
                .With("Button", ErrorConsolePath);
            AddImmutableAction("ToggleShowCoords", _binding: "<Keyboard>/0");
            AddImmutableAction("CompleteConfGoals", _binding: "<Keyboard>/1");
            AddImmutableAction("Pause", _binding: "<Keyboard>/p");
            AddImmutableAction("ToggleUI", _binding: "<Keyboard>/u");
            AddImmutableAction("LevelEditor", _binding: "<Keyboard>/l");
            AddImmutableAction("SkipLevel", _binding: "<Keyboard>/n");
            AddImmutableAction("RepeatLastAction", _binding: "<Keyboard>/f");
            AddImmutableAction("CompleteMission", _binding: "<Keyboard>/m");
            AddImmutableAction("Reload", _actionType: InputActionType.Button).AddCompositeBinding("ButtonWithOneModifier")
            .With("Modifier", "<Keyboard>/ctrl")
            .With("Button", "<Keyboard>/r");
            AddImmutableAction("SaveCameraPosition", _binding: "<Keyboard>/leftBracket");
            AddImmutableAction("ToggleCameraPosition", _binding: "<Keyboard>/rightBracket");
            AddImmutableAction("ExitMapDetailsView", _binding: "<Mouse>/rightButton").AddBinding("<Gamepad>/buttonEast");
            immutableActionMap.Enable();
        }
        
        /// <summary>
        /// Each action gets its first binding through _binding, so index 0 holds the mouse or
        /// keyboard default (or the stick for the two stick actions); the click and stick mode code
        /// and GetClickMode/GetStickMode depend on that order. ResetControls calls this again to
        /// rebuild the defaults.
        /// </summary>
        private void CreateStandardActions()
        {
            standardActionMap = new InputActionMap("StandardActions");
            AddRebindableAction("Select", _binding: MenuClickPath).AddBinding("<Gamepad>/buttonSouth");
            AddRebindableAction("IssueOrder", "Issue Order", _binding: "<Mouse>/rightButton").AddBinding("<Gamepad>/buttonSouth");
            AddRebindableAction("Deselect", _binding: "<Mouse>/middleButton").AddBinding("<Gamepad>/buttonEast");
            AddRebindableAction("Foresee", "Foresee", _binding: "<Keyboard>/enter").AddBinding("<Gamepad>/dpad/right");
            AddRebindableAction("EndTurn", "End Turn", _binding: "<Keyboard>/enter").AddBinding("<Gamepad>/buttonNorth");
            AddRebindableAction("Rewind", _binding: "<Keyboard>/backspace").AddBinding("<Gamepad>/dpad/left");
            AddRebindableAction("SelectNextWizard", "Next Wizard", _binding: "<Keyboard>/tab").AddBinding("<Gamepad>/rightShoulder");
            AddRebindableAction("SelectPrevWizard", "Previous Wizard", _binding: "<Gamepad>/leftShoulder");
            AddRebindableAction("SelectNextAbility", "Next Ability / Dialog Choice", _binding: "<Keyboard>/downArrow").AddBinding("<Gamepad>/dpad/down");
            AddRebindableAction("SelectPrevAbility", "Previous Ability / Dialog Choice", _binding: "<Keyboard>/upArrow").AddBinding("<Gamepad>/dpad/up");
            AddRebindableAction("ZoomIn", "Zoom In", _binding: "<Gamepad>/rightTrigger");
            AddRebindableAction("ZoomOut", "Zoom Out", _binding: "<Gamepad>/leftTrigger");
            // Giving a control type here replaces the "Button" default that AddAction would
            // otherwise set, so the stick's Vector2 can be read.
            AddRebindableAction("VirtualCursor", "Gamepad Cursor Stick", _binding: "<Gamepad>/leftStick", _processors: "StickDeadzone(min=0.3,max=1)", _expectedControlType:"Vector2");
            AddRebindableAction("PanStick", "Gamepad Pan Stick", _binding: "<Gamepad>/rightStick", _processors: "StickDeadzone(min=0.3,max=1)", _expectedControlType:"Vector2");
            AddRebindableAction("Pan", "Pan (while held)", _binding: "<Keyboard>/space").AddBinding("<Mouse>/leftButton");
            AddRebindableAction("PanUp", "Pan Up", _binding: "<Keyboard>/w");
            AddRebindableAction("PanDown", "Pan Down", _binding: "<Keyboard>/s");
            AddRebindableAction("PanLeft", "Pan Left", _binding: "<Keyboard>/a");
            AddRebindableAction("PanRight", "Pan Right", _binding: "<Keyboard>/d");
            AddRebindableAction("CameraRotate", "Rotate Camera", _binding: "<Mouse>/rightButton").AddBinding("<Gamepad>/buttonWest");
            AddRebindableAction("CameraRotationLock", "Camera Rotation Lock", _binding: "<Keyboard>/r");
            AddRebindableAction("CameraReset", "Camera Reset", _binding: "<Keyboard>/c");
            AddRebindableAction("MenuOpen", "Open Menu", _binding: "<Keyboard>/escape").AddBinding("<Gamepad>/start");
            AddRebindableAction("MenuBack", "Menu Back", _binding: "<Keyboard>/escape").AddBinding("<Gamepad>/buttonEast");
            AddRebindableAction("MenuSelect", "Menu Select", _binding: "<Mouse>/leftButton").AddBinding("<Gamepad>/buttonSouth");
            AddRebindableAction("RefundPerk", "Refund Perk (Perks Menu)", _binding: "<Mouse>/rightButton").AddBinding("<Gamepad>/buttonWest");
            AddRebindableAction("SkipLine", "Skip Dialog Line", _binding: "<Mouse>/leftButton").AddBinding("<Gamepad>/dpad/down");
            AddRebindableAction("IncDialogSpeed", "Increase Dialog Speed", _binding: "<Keyboard>/numpadPlus");
            AddRebindableAction("DecDialogSpeed", "Decrease Dialog Speed", _binding: "<Keyboard>/numpadMinus");
            AddRebindableAction("Screenshot", _binding: "<Keyboard>/t");
            AddRebindableAction("SlowMo", "Slow Motion", _binding: "<Keyboard>/ctrl");
            AddRebindableAction("DeleteObject", "Delete Object (in level editor)", _binding: "<Keyboard>/delete");
            // Creates Num1 to Num9, each bound to the matching digit key on the keyboard.
            for (var i = 1; i <= 9; i++)
            {
                AddRebindableAction($"Num{i}", $"Select Ability / Dialog Choice {i}", _binding: $"<Keyboard>/{i}");
            }
            standardActionMap.Enable();
        }
        
        /// <summary>
        /// The two wrappers differ only in which map receives the action.
        /// </summary>
        private InputAction AddImmutableAction(string _actionName, string _displayName = null, InputActionType _actionType = InputActionType.PassThrough, string _binding = null, string _processors = null, string _expectedControlType = null)
        {
            return AddAction(immutableActionMap, _actionName, _displayName, _actionType, _binding, _processors, _expectedControlType);
        }

        private InputAction AddRebindableAction(string _actionName, string _displayName = null, InputActionType _actionType = InputActionType.PassThrough, string _binding = null, string _processors = null, string _expectedControlType = null)
        {
            return AddAction(standardActionMap, _actionName, _displayName, _actionType, _binding, _processors, _expectedControlType);
        }

        /// <summary>
        /// Adds the action with its first binding and processors; it falls back to the "Button"
        /// control type when none is given, and records a display name only when one is supplied
        /// and the name has no entry yet, which keeps Dictionary.Add from throwing on a repeated
        /// name.
        /// </summary>
        private InputAction AddAction(InputActionMap _actionMap, string _actionName, string _displayName, InputActionType _actionType, string _binding, string _processors, string _expectedControlType)
        {
            var action = _actionMap.AddAction(_actionName, _actionType, _binding, processors: _processors);
            if (string.IsNullOrEmpty(_expectedControlType))
            {
                action.expectedControlType = "Button";
            }
            else
            {
                action.expectedControlType = _expectedControlType;
            }
            if (_displayName != null && !displayNameMap.ContainsKey(_actionName))
            {
                displayNameMap.Add(_actionName, _displayName);
            }
            return action;
        }

        /// <summary>
        /// Returns the layout prefix that paths and MatchesPrefix use; an unknown enum value logs
        /// an error and yields null.
        /// </summary>
        public string DeviceToPath(Device _device)
        {
            switch (_device)
            {
                case Device.Mouse:
                    return "<Mouse>";
                case Device.Keyboard:
                    return "<Keyboard>";
                case Device.Gamepad:
                    return "<Gamepad>";
                default:
                    Dev.LogError("InputManager", "DeviceToPath unhandled device enum:", _device);
                    return null;
            }
        }

        /// <summary>
        /// Prefix matching is case sensitive; LoadData relies on the ArgumentException to skip
        /// saved entries whose device it cannot tell.
        /// </summary>
        public Device GetDeviceFromPath(string _path)
        {
            if (_path.StartsWith("<Mouse>")) return Device.Mouse;
            if (_path.StartsWith("<Keyboard>")) return Device.Keyboard;
            if (_path.StartsWith("<Gamepad>")) return Device.Gamepad;

            throw new ArgumentException("Path does not match a valid device: " + _path);
        }
        /// <summary>
        /// Returns the index of the first plain binding whose path starts with the device prefix,
        /// or of a composite header whose first part does; e.g. Move's header at 0 has
        /// "&lt;Keyboard&gt;/upArrow" at 1, so the Keyboard query returns 0. Composite parts
        /// themselves are never returned, and -1 means no binding for the device.
        /// </summary>
        public int GetBindingIndexForDevice(string _actionName, Device _device)
        {
            var action = GetAction(_actionName);
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (!action.bindings[i].isPartOfComposite)
                {
                    if (action.bindings[i].effectivePath.StartsWith(DeviceToPath(_device)))
                    {
                        return i;
                    }
                }
                if (action.bindings[i].isComposite)
                {
                    if (i + 1 < action.bindings.Count)
                    {
                        if (action.bindings[i+1].isPartOfComposite)
                        {
                            if (action.bindings[i+1].effectivePath.StartsWith(DeviceToPath(_device)))
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Unlike GetBindingIndexForDevice, this checks every binding including composite parts and
        /// returns the first match by effective path, so it can return a part rather than its
        /// header; it returns null when the action is missing or has no match.
        /// </summary>
        public InputBinding? GetBindingForDevice(string _actionName, Device _device)
        {
            var action = GetAction(_actionName);
            if (action != null)
            {
                for (int i = 0; i < action.bindings.Count; i++)
                {
                    if (action.bindings[i].effectivePath.StartsWith(DeviceToPath(_device)))
                    {
                        return action.bindings[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Once WaitForRebind reports true, the rebind panel is refreshed, the wrapper is disposed
        /// and cleared so RebindInProgress turns false and MenuBack resolves again, and then the
        /// options are saved.
        /// </summary>
        private void Update()
        {
            if (rebindInProgress != null && rebindInProgress.WaitForRebind())
            {
                MenuHelper.rebindPanel.UpdateAllBindings();
                rebindInProgress.Dispose();
                rebindInProgress = null;
                Managers.Save.SaveOptionsData();
            }
        }

        /// <summary>
        /// Refuses while a rebind is running; the standard map is disabled around the override
        /// changes and enabled again at the end, even for an unhandled mode.
        /// </summary>
        public void SetClickMode(ClickMode _mode)
        {
            if (RebindInProgress)
            {
                Dev.LogError("InputManager", "Cannot change click modes while interactive rebinding in progress");
                return;
            }
            standardActionMap.Disable();
            // rightOrders is the default layout, so removing the index 0 overrides restores left
            // select, right order and middle deselect, and the mouse keys leave toSave because the
            // defaults need no saving.
            if (_mode == ClickMode.rightOrders)
            {
                standardActionMap["Select"].RemoveBindingOverride(0);
                standardActionMap["IssueOrder"].RemoveBindingOverride(0);
                standardActionMap["Deselect"].RemoveBindingOverride(0);
                toSave.Remove(new ControlKey("Select", Device.Mouse));
                toSave.Remove(new ControlKey("IssueOrder", Device.Mouse));
                toSave.Remove(new ControlKey("Deselect", Device.Mouse));
            }
            else if (_mode == ClickMode.leftDeselect)
            {
                standardActionMap["Select"].ApplyBindingOverride(0, "<Mouse>/leftButton");
                standardActionMap["IssueOrder"].ApplyBindingOverride(0, "<Mouse>/rightButton");
                standardActionMap["Deselect"].ApplyBindingOverride(0, "<Mouse>/leftButton");
                toSave.Add(new ControlKey("Select", Device.Mouse));
                toSave.Add(new ControlKey("IssueOrder", Device.Mouse));
                toSave.Add(new ControlKey("Deselect", Device.Mouse));
            }
            else if (_mode == ClickMode.leftOrders)
            {
                standardActionMap["Select"].ApplyBindingOverride(0, "<Mouse>/leftButton");
                standardActionMap["IssueOrder"].ApplyBindingOverride(0, "<Mouse>/leftButton");
                standardActionMap["Deselect"].ApplyBindingOverride(0, "<Mouse>/rightButton");
                toSave.Add(new ControlKey("Select", Device.Mouse));
                toSave.Add(new ControlKey("IssueOrder", Device.Mouse));
                toSave.Add(new ControlKey("Deselect", Device.Mouse));
            }
            else
            {
                Dev.LogError("InputManager", "Unhandles Click Mode:", _mode.ToString());
            }
            standardActionMap.Enable();
        }
        
        /// <summary>
        /// Works like SetClickMode: leftCursor drops the overrides and the save entries, while
        /// rightCursor swaps the two sticks at index 0 and marks both for saving.
        /// </summary>
        public void SetStickMode(StickMode _mode)
        {
            if (RebindInProgress)
            {
                Dev.LogError("InputManager", "Cannot change stick modes while interactive rebinding in progress");
                return;
            }
            standardActionMap.Disable();
            if (_mode == StickMode.leftCursor)
            {
                standardActionMap["VirtualCursor"].RemoveBindingOverride(0);
                standardActionMap["PanStick"].RemoveBindingOverride(0);
                toSave.Remove(new ControlKey("VirtualCursor", Device.Gamepad));
                toSave.Remove(new ControlKey("PanStick", Device.Gamepad));
            }
            else if (_mode == StickMode.rightCursor)
            {
                standardActionMap["VirtualCursor"].ApplyBindingOverride(0, "<Gamepad>/rightStick");
                standardActionMap["PanStick"].ApplyBindingOverride(0, "<Gamepad>/leftStick");
                toSave.Add(new ControlKey("VirtualCursor", Device.Gamepad));
                toSave.Add(new ControlKey("PanStick", Device.Gamepad));
            }
            else
            {
                Dev.LogError("InputManager", "Unhandled Stick Mode:", _mode.ToString());
            }
            standardActionMap.Enable();
        }

        /// <summary>
        /// The index comes from GetBindingIndexForDevice and is -1 when the action has no binding
        /// for that device; it is passed to the wrapper unchanged, and Update finishes the rebind.
        /// </summary>
        public void RebindControl(string _actionName, Device _device)
        {
            var action = standardActionMap[_actionName];
            var index = GetBindingIndexForDevice(_actionName, _device);
            rebindInProgress = new RebindWrapper(action, _device, index);
        }

        /// <summary>
        /// Throws away the whole standard map, including any overrides and bindings added by
        /// LoadData, and rebuilds the defaults; displayNameMap keeps its entries, since AddAction
        /// skips names it already has, and toSave is cleared so the next save writes no overrides.
        /// </summary>
        public void ResetControls()
        {
            standardActionMap.Disable();
            standardActionMap.Dispose();
            standardActionMap = null;
            CreateStandardActions();
            toSave.Clear();
            Managers.Save.SaveOptionsData();
        }

        /// <summary>
        /// Compares binding 0 of each of the three actions against each preset in turn; the
        /// defaults match rightOrders, and any other combination, such as a rebound Select, is
        /// reported as custom.
        /// </summary>
        public ClickMode GetClickMode()
        {
            if (standardActionMap["Select"].bindings[0].effectivePath == "<Mouse>/leftButton"
                && standardActionMap["IssueOrder"].bindings[0].effectivePath == "<Mouse>/rightButton"
                && standardActionMap["Deselect"].bindings[0].effectivePath == "<Mouse>/middleButton")
            {
                return ClickMode.rightOrders;
            }
            if (standardActionMap["Select"].bindings[0].effectivePath == "<Mouse>/leftButton"
                && standardActionMap["IssueOrder"].bindings[0].effectivePath == "<Mouse>/rightButton"
                && standardActionMap["Deselect"].bindings[0].effectivePath == "<Mouse>/leftButton")
            {
                return ClickMode.leftDeselect;
            }
            if (standardActionMap["Select"].bindings[0].effectivePath == "<Mouse>/leftButton"
                && standardActionMap["IssueOrder"].bindings[0].effectivePath == "<Mouse>/leftButton"
                && standardActionMap["Deselect"].bindings[0].effectivePath == "<Mouse>/rightButton")
            {
                return ClickMode.leftOrders;
            }
            return ClickMode.custom;
        }

        /// <summary>
        /// Same comparison for the two stick actions, with custom for anything other than the two
        /// preset pairings.
        /// </summary>
        public StickMode GetStickMode()
        {
            if (standardActionMap["VirtualCursor"].bindings[0].effectivePath == "<Gamepad>/leftStick"
                && standardActionMap["PanStick"].bindings[0].effectivePath == "<Gamepad>/rightStick")
            {
                return StickMode.leftCursor;
            }
            if (standardActionMap["VirtualCursor"].bindings[0].effectivePath == "<Gamepad>/rightStick"
                && standardActionMap["PanStick"].bindings[0].effectivePath == "<Gamepad>/leftStick")
            {
                return StickMode.rightCursor;
            }
            return StickMode.custom;
        }

        /// <summary>
        /// Null or empty names become "&lt;no action&gt;", and names without a registered display
        /// name are returned as they are.
        /// </summary>
        public string GetActionDisplayName(string _actionName)
        {
            if (string.IsNullOrEmpty(_actionName))
            {
                return "<no action>";
            }
            if (displayNameMap.ContainsKey(_actionName))
            {
                return displayNameMap[_actionName];
            }
            return _actionName;
        }

        /// <summary>
        /// _index counts logical bindings rather than raw entries: any binding followed by a
        /// composite part is skipped, so a composite and its parts count once. For [header, up,
        /// down, gamepad] with _index 1, entries 0 and 1 are skipped, entry 2 raises the count to
        /// 1, and the loop stops at i=3, the gamepad binding. A missing action, negative index or
        /// index past the end gives "None".
        /// </summary>
        public string GetBinding(string _actionName, int _index=0)
        {
            var action = GetAction(_actionName);
            if (action != null && _index >= 0)
            {
                int i, activeBindings;
                for (i = 0, activeBindings = 0; i < action.bindings.Count() && activeBindings < _index; i++)
                {
                    if (i + 1 < action.bindings.Count() && action.bindings[i+1].isPartOfComposite)
                    {
                        continue;
                    }
                    activeBindings++;
                }
                if (i < action.bindings.Count())
                {
                    return action.GetBindingDisplayString(i);
                }
            }
            return "None";
        }

        /// <summary>
        /// Takes a raw binding index, not the logical one GetBinding uses; -1 or an index past the
        /// end gives null, and a composite header's path matches no device prefix, so it also gives
        /// null.
        /// </summary>
        public Sprite GetBindingSprite(string _actionName, int _index)
        {
            var action = GetAction(_actionName);
            if (action != null && _index >= 0)
            {
                if (_index < action.bindings.Count)
                {
                    return GetPathSprite(action.bindings[_index].effectivePath);
                }
            }
            return null;
        }

        /// <summary>
        /// The whole path is lowercased first, then the prefix is cut off by its length (11, 10 or
        /// 8 characters for keyboard, gamepad and mouse), so the dictionaries are looked up with
        /// lowercase keys; any scroll path shares the middle button sprite, and anything else
        /// unmatched gives null.
        /// </summary>
        public Sprite GetPathSprite(string _path)
        {
            _path = _path.ToLowerInvariant();
            if (_path.StartsWith("<keyboard>/"))
            {
                var key = _path.Substring(11);
                if (keyboardSpriteMap.ContainsKey(key))
                {
                    return keyboardSpriteMap[key];
                }
            }
            else if (_path.StartsWith("<gamepad>/"))
            {
                var key = _path.Substring(10);
                if (gamepadSpriteMap.ContainsKey(key))
                {
                    return gamepadSpriteMap[key];
                }
            }
            else if (_path.StartsWith("<mouse>/"))
            {
                var key = _path.Substring(8);
                if (key == "leftbutton")
                {
                    return leftMouseSprite;
                }
                if (key == "rightbutton")
                {
                    return rightMouseSprite;
                }
                if (key == "middlebutton")
                {
                    return middleMouseSprite;
                }
                if (key.StartsWith("scroll"))
                {
                    return middleMouseSprite;
                }
            }
            return null;
        }

        /// <summary>
        /// Combines the device lookup with the index-based overload, so an action with no binding
        /// for the device yields -1 and therefore null.
        /// </summary>
        public Sprite GetBindingSprite(string _actionName, Device _device)
        {
            var index = GetBindingIndexForDevice(_actionName, _device);
            return GetBindingSprite(_actionName, index);
        }

        /// <summary>
        /// The fixed map wins when both maps have a name; FindAction with throwIfNotFound false
        /// makes an unknown name give null.
        /// </summary>
        public InputAction GetAction(string _actionName)
        {
            return immutableActionMap.FindAction(_actionName, false) ?? standardActionMap.FindAction(_actionName, false);
        }
        
        // Should not usually be called directly - use ControlIsPressed or ControlIsDown instead
        private InputAction GetActionForInput(string _actionName)
        {
            // Only MenuBack is hidden; with it null, GetActiveControl returns null, so
            // ControlIsPressed, ControlDown and ControlUp all report false for it during a rebind.
            if (_actionName == "MenuBack" && rebindInProgress != null)
            {
                // Make it so that the MenuBack control doesn't exist while rebinding is in progress
                // This is to allow us to use the MenuBack control's binding when rebinding
                return null;
            }
            return GetAction(_actionName);
        }

        /// <summary>
        /// activeControl is null when nothing bound to the action is currently actuated.
        /// </summary>
        public InputControl GetActiveControl(string _actionName)
        {
            return GetActionForInput(_actionName)?.activeControl;
        }

        /// <summary>
        /// A blocked press returns false before lastPressedControl is touched, so blocked input
        /// never changes GamepadMode.
        /// </summary>
        public bool ControlIsPressed(string _actionName)
        {
            var controlIsPressed = false;
            var control = GetActiveControl(_actionName);
            if (control != null)
            {
                controlIsPressed = control.IsPressed();
                if (controlIsPressed && ControlBlocked(_actionName, control))
                {
                    return false;
                }
            }
            if (controlIsPressed)
            {
                lastPressedControl = control;
            }
            return controlIsPressed;
        }
        
        /// <summary>
        /// The triggered path covers actions created with the Button type, which here are the fixed
        /// modifier composites; PassThrough actions fall through to the per-frame button check
        /// below.
        /// </summary>
        public bool ControlDown(string _actionName)
        {
            var controlDown = false;
            var action = GetActionForInput(_actionName);
            if (action != null && action.type == InputActionType.Button)
            {
                // This approach works for controls specified as a "Button" action type and dedicated to a single ButtonControl (e.g. buttonSouth or leftButton)
                // secondary buttons can exist in the form of "Modifier" entries in a composite
                controlDown = action.triggered;
                if (controlDown && ControlBlocked(_actionName, action.activeControl))
                {
                    return false;
                }
            }
            if (!controlDown)
            {
                // Chceck if not one of the conditions above
                // This approach works for any control as long as it is a ButtonControl (e.g. any keyboard key, or the ButtonControl of a composite type like dpad/up)
                // Most of our non-rebindable actions fit into this category, as they require more complex composite or modifier bindings
                var buttonControl = GetActiveControl(_actionName) as ButtonControl;
                if (action != null && buttonControl != null)
                {
                    // Requiring the Performed phase as well as wasPressedThisFrame reports only
                    // the frame of the press, not every frame the key is held.
                    controlDown = action.phase == InputActionPhase.Performed && buttonControl.wasPressedThisFrame;
                    if (controlDown && ControlBlocked(_actionName, action.activeControl))
                    {
                        return false;
                    }
                }
            }
            // The active control is fetched again here because the triggered path never stored it
            // in a local.
            if (controlDown)
            {
                var control = GetActiveControl(_actionName);
                lastPressedControl = control;
            }
            return controlDown;
        }
        
        /// <summary>
        /// Does not update lastPressedControl, so releases have no effect on GamepadMode.
        /// </summary>
        public bool ControlUp(string _actionName)
        {
            // Only valid for individual ButtonControls
            var buttonControl = GetActiveControl(_actionName) as ButtonControl;
            return buttonControl != null && buttonControl.wasReleasedThisFrame && !ControlBlocked(_actionName, buttonControl);
        }
        
        /// <summary>
        /// "Zoom" is an alias for the fixed Scroll action; mouse input with the cursor off screen
        /// reads as 0, but text input blocking is not applied to axes.
        /// </summary>
        public float AxisValue(string _actionName)
        {
            // Only valid for AxisControls
            var action = _actionName == "Zoom" ? GetActionForInput("Scroll") : GetActionForInput(_actionName);
            if (BlockMouseControl(action.activeControl))
            {
                return 0;
            }
            return action.ReadValue<float>();
        }

        /// <summary>
        /// No blocking of any kind is applied here, unlike the button checks.
        /// </summary>
        public Vector2 VectorValue(string _actionName)
        {
            // Only valid for Vector2Controls
            return GetActionForInput(_actionName).ReadValue<Vector2>();
        }

        /// <summary>
        /// A control is blocked if either the off-screen mouse rule or the text input rule applies.
        /// </summary>
        private bool ControlBlocked(string _actionName, InputControl _control)
        {
            return BlockMouseControl(_control) || BlockedByTextInput(_actionName, _control);
        }

        /// <summary>
        /// The bounds test uses MousePosition, so the virtual cursor's position is tested when it
        /// is active; the edges count as inside, e.g. x equal to Screen.width is not blocked, while
        /// x = -1 is.
        /// </summary>
        private bool BlockMouseControl(InputControl _control)
        {
            if (_control != null)
            {
                // Block mouse controls when the mouse is outside the screen bounds
                var mousePosition = MousePosition;
                // This only computes whether the cursor is outside the screen; the block also
                // requires the control to be a mouse control.
                var pos = mousePosition.x < 0 || mousePosition.x > Screen.width || mousePosition.y < 0 || mousePosition.y > Screen.height;
                if (pos && InputControlPath.MatchesPrefix(DeviceToPath(Device.Mouse), _control))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies only to keyboard controls, and only when the control manager exists and reports
        /// text input mode.
        /// </summary>
        private bool BlockedByTextInput(string _actionName, InputControl _control)
        {
            if (Managers.Control != null && Managers.Control.TextInputMode && _control != null && _actionName != "Escape" && InputControlPath.MatchesPrefix(DeviceToPath(Device.Keyboard), _control)) 
            {
                // Block all keyboard controls when TextInput has focus
                // Escape is excluded here because it needs to work to defocus the text input
                return true;
            }
            return false;
        }

        /// <summary>
        /// False when the action has no active control, so an idle action matches no device.
        /// </summary>
        public bool CurrentControlIsDevice(string _actionName, Device _device)
        {
            var control = GetActiveControl(_actionName);
            if (control != null && InputControlPath.MatchesPrefix(DeviceToPath(_device), control))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the devices in enum order (Mouse, Keyboard, Gamepad) and returns the first one
        /// that owns the active control, or null when the action is idle.
        /// </summary>
        private Device? GetActiveControlDevice(string _actionName)
        {
            foreach (Device d in Enum.GetValues(typeof(Device)))
            {
                if (CurrentControlIsDevice(_actionName, d))
                {
                    return d;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Yields the effective path of the first matching binding, which can be a composite part,
        /// or null when there is none.
        /// </summary>
        private string GetPathForControlAndDevice(string _actionName, Device _device)
        {
            var binding = GetBindingForDevice(_actionName, _device);
            return binding?.effectivePath;
        }

        /// <summary>
        /// True when the action's active control is also Select's or MenuClick's binding on the
        /// same device; e.g. in leftOrders mode an IssueOrder click on the left button matches
        /// Select's "&lt;Mouse&gt;/leftButton". MenuClick has only a mouse binding, so for other
        /// devices its path is null and that check is skipped.
        /// </summary>
        public bool CurrentControlConflictsWithSelect(string _actionName)
        {
            var control = GetActiveControl(_actionName);
            var device = GetActiveControlDevice(_actionName);
            if (device != null)
            {
                var selectPath = GetPathForControlAndDevice("Select", (Device)device);
                if (selectPath != null && InputControlPath.Matches(selectPath, control))
                {
                    return true;
                }
                var menuClickPath = GetPathForControlAndDevice("MenuClick", (Device)device);
                if(menuClickPath != null && InputControlPath.Matches(menuClickPath, control))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Marks a pair so SaveData writes it; marking it again has no effect because toSave is a
        /// set.
        /// </summary>
        public void AddControlToSaveList(string _actionName, Device _device)
        {
            toSave.Add(new ControlKey(_actionName, _device));
        }

        #region SaveData
        public override string SaveName => "InputMapping";
        /// <summary>
        /// Writes the two confirm flags, then one "controlOverride" list entry per marked pair in
        /// set order, e.g. "IssueOrder:&lt;Mouse&gt;/leftButton" in leftOrders mode. The override
        /// path is used when there is one, else the binding's own path, so bindings added by
        /// LoadData are saved through their path.
        /// </summary>
        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("endTurnConfirm", endTurnConfirm);
            _writer.WriteData("skipDialogConfirm", skipDialogConfirm);
            foreach (var controlKey in toSave)
            {
                var binding = GetBindingForDevice(controlKey.actionName, controlKey.device);
                if (binding != null)
                {
                    var saveString = controlKey.actionName + ":";
                    if (string.IsNullOrEmpty(((InputBinding)binding).overridePath))
                    {
                        saveString += ((InputBinding)binding).path;
                    }
                    else
                    {
                        saveString += ((InputBinding)binding).overridePath;
                    }
                    _writer.WriteListData("controlOverride", saveString);
                }
                else
                {
                    // A marked pair whose action has no binding for the device is logged and left
                    // out of the save.
                    Dev.LogError("InputManager", "Marked control to save", controlKey, "but no binding exists");
                }
            }
        }

        /// <summary>
        /// Both flags default to true when absent; each saved entry is split on ':' and only the
        /// first two pieces are used.
        /// </summary>
        public void LoadData(DataBlock _data)
        {
            endTurnConfirm = _data.GetBoolValueOrDefault("endTurnConfirm", true);
            skipDialogConfirm = _data.GetBoolValueOrDefault("skipDialogConfirm", true);
            if (_data.ContainsKey("controlOverride"))
            {
                var overrideList = _data.FindList("controlOverride");
                foreach (string controlOverride in overrideList)
                {
                    string actionName;
                    string controlPath;
                    try
                    {
                        var split = controlOverride.Split(':');
                        actionName = split[0];
                        controlPath = split[1];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Dev.LogError("InputManager", "Unable to parse controlOverride:", controlOverride);
                        continue;
                    }
                    Device device;
                    try
                    {
                        device = GetDeviceFromPath(controlPath);
                    }
                    catch (ArgumentException)
                    {
                        Dev.LogError("InputManager", "Unable to find device from binding path:", controlPath);
                        continue;
                    }
                    // The saved path is compared case-insensitively against the binding's original
                    // path, not its effective one, so a saved default path applies nothing and the
                    // pair stays unmarked, while a different path becomes an override at that
                    // device's index and is marked for saving.
                    var currentActionBinding = GetBindingForDevice(actionName, device);
                    if (currentActionBinding != null)
                    {
                        // This action already has a binding for this device, check if matches saved controlOverride
                        if (((InputBinding)currentActionBinding).path.ToLower() != controlPath.ToLower())
                        {
                            var index = GetBindingIndexForDevice(actionName, device);
                            GetAction(actionName).ApplyBindingOverride(index, controlPath);
                            AddControlToSaveList(actionName, device);
                        }
                    }
                    else
                    {
                        // The action doesn't have a binding from this device, add one
                        if (GetAction(actionName) != null)
                        {
                            GetAction(actionName).AddBinding(controlPath);
                            AddControlToSaveList(actionName, device);
                        }
                    }
                }
            }
        }

        public void FinishLoadingData()
        {
            
        }
        #endregion
    }
}
