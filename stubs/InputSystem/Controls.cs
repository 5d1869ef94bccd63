// Stand-in for the Unity Input System's controls and devices (UnityEngine.InputSystem, .Controls, .LowLevel):
// plain C#. Devices hold key/button/axis values that the host sets (Press/Release/SetValue/MoveTo); queued
// changes are applied once per frame in InputSystem.Update (hooked to UnityEngine.Host.BeforeFrame), which is
// when wasPressedThisFrame/wasReleasedThisFrame/isPressed change.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Gives 0 for a control that has no magnitude of its own; Unity's base InputControl gives -1
    /// there.
    /// </summary>
    public class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        internal bool synthetic, noisy;
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get; internal set; }
        public string layout => GetType().Name.Replace("Control", "");
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        internal T Add<T>(string _name, string _displayName = null, bool _synthetic = false) where T : InputControl, new()
        {
            var c = new T { name = _name, displayName = _displayName ?? Humanize(_name), parent = this, device = device, synthetic = _synthetic };
            children.Add(c);
            c.Build();
            return c;
        }
        internal virtual void Build() { }
        internal static string Humanize(string _name)
        {
            var s = new System.Text.StringBuilder();
            foreach (char ch in _name)
            {
                if (s.Length > 0 && char.IsUpper(ch)) s.Append(' ');
                s.Append(s.Length == 0 ? char.ToUpperInvariant(ch) : ch);
            }
            return s.ToString();
        }

        /// <summary>Child by path relative to this control, e.g. "dpad/up"; case-insensitive.</summary>
        public InputControl this[string _path] => Child(_path) ?? throw new KeyNotFoundException(_path);
        InputControl Child(string _path)
        {
            InputControl c = this;
            foreach (var part in _path.Split('/'))
            {
                c = c.children.FirstOrDefault(x => string.Equals(x.name, part, StringComparison.OrdinalIgnoreCase));
                if (c == null) return null;
            }
            return c;
        }
        internal IEnumerable<InputControl> AllControls() => children.SelectMany(c => new[] { c }.Concat(c.AllControls()));

        public virtual float EvaluateMagnitude() => 0;
        public virtual object ReadValueAsObject() => null;
        internal virtual bool ChangedThisUpdate => children.Any(c => c.ChangedThisUpdate);
        public bool IsPressed(float _buttonPressPoint = 0) => EvaluateMagnitude() >= (_buttonPressPoint > 0 ? _buttonPressPoint : ButtonControl.pressPoint);
        public override string ToString() => $"{layout}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public class InputDevice : InputControl
    {
        public bool native { get; internal set; }

        // ---- host-facing: queue a change; it takes effect at the next frame's input update ----
        public void Press(string _control) => SetValue(_control, 1);
        public void Release(string _control) => SetValue(_control, 0);
        public void SetValue(string _control, float _value) => InputSystem.Queue(() => ((AxisControl)this[_control]).Set(_value));
        internal virtual void BeginUpdate() { }
        internal virtual void EndUpdate() { }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always the keyboard added last, whether or not it has had input; in Unity, current also
        /// moves to whichever keyboard last got input.
        /// </summary>
        public static Keyboard current => InputSystem.Current<Keyboard>();
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public ButtonControl anyKey { get; private set; }
        public ButtonControl ctrlKey { get; private set; }
        public ButtonControl shiftKey { get; private set; }
        public ButtonControl altKey { get; private set; }
        public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl spaceKey => keys[Key.Space];

        internal static string KeyControlName(Key _key)
        {
            var n = _key.ToString();
            if (n.StartsWith("Digit")) return n.Substring(5);
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }
        internal override void Build()
        {
            anyKey = Add<ButtonControl>("anyKey", "Any Key", true);
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None)
                {
                    keys[k] = Add<KeyControl>(KeyControlName(k));
                }
            ctrlKey = Add<ButtonControl>("ctrl", "Ctrl", true);
            shiftKey = Add<ButtonControl>("shift", "Shift", true);
            altKey = Add<ButtonControl>("alt", "Alt", true);
        }
        internal override void EndUpdate()
        {
            ctrlKey.Set(Math.Max(keys[Key.LeftCtrl].value, keys[Key.RightCtrl].value));
            shiftKey.Set(Math.Max(keys[Key.LeftShift].value, keys[Key.RightShift].value));
            altKey.Set(Math.Max(keys[Key.LeftAlt].value, keys[Key.RightAlt].value));
            anyKey.Set(keys.Values.Any(k => k.isPressed) ? 1 : 0);
        }

        // ---- host-facing ----
        public void Press(Key _key) => SetValue(KeyControlName(_key), 1);
        public void Release(Key _key) => SetValue(KeyControlName(_key), 0);
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => InputSystem.Current<Mouse>();
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public Vector2Control scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }
        internal override void Build()
        {
            position = Add<Vector2Control>("position"); position.noisy = true;
            delta = Add<Vector2Control>("delta"); delta.noisy = true;
            scroll = Add<Vector2Control>("scroll");
            leftButton = Add<ButtonControl>("leftButton");
            rightButton = Add<ButtonControl>("rightButton");
            middleButton = Add<ButtonControl>("middleButton");
        }
        // delta and scroll are per-update amounts: they go back to zero unless moved again.
        internal override void BeginUpdate() { delta.Set(Vector2.zero); scroll.Set(Vector2.zero); }

        /// <summary>Moves the pointer at once (no delta), as the game's cursor warping does.</summary>
        public void WarpCursorPosition(Vector2 _position) => position.Set(_position);

        // ---- host-facing ----
        public void MoveTo(Vector2 _position) => InputSystem.Queue(() =>
        {
            delta.Set(delta.ReadValue() + (_position - position.ReadValue()));
            position.Set(_position);
        });
        public void Scroll(Vector2 _amount) => InputSystem.Queue(() => scroll.Set(scroll.ReadValue() + _amount));
    }

    /// <summary>
    /// Unlike Unity's Gamepad, this stub has no static current.
    /// </summary>
    public class Gamepad : InputDevice
    {
        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl buttonWest { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public DpadControl dpad { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        /// <summary>
        /// Builds no leftStickButton or rightStickButton, which Unity's Gamepad has.
        /// </summary>
        internal override void Build()
        {
            buttonSouth = Add<ButtonControl>("buttonSouth");
            buttonEast = Add<ButtonControl>("buttonEast");
            buttonWest = Add<ButtonControl>("buttonWest");
            buttonNorth = Add<ButtonControl>("buttonNorth");
            leftShoulder = Add<ButtonControl>("leftShoulder");
            rightShoulder = Add<ButtonControl>("rightShoulder");
            leftTrigger = Add<ButtonControl>("leftTrigger");
            rightTrigger = Add<ButtonControl>("rightTrigger");
            startButton = Add<ButtonControl>("start");
            selectButton = Add<ButtonControl>("select");
            dpad = Add<DpadControl>("dpad");
            leftStick = Add<StickControl>("leftStick");
            rightStick = Add<StickControl>("rightStick");
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;
        int changedUpdate = -1;
        internal int pressUpdate = -1, releaseUpdate = -1;
        internal void Set(float _value)
        {
            if (_value == value) return;
            bool was = value >= ButtonControl.pressPoint, now = _value >= ButtonControl.pressPoint;
            value = _value;
            changedUpdate = InputSystem.updateCount;
            if (now && !was) pressUpdate = InputSystem.updateCount;
            if (was && !now) releaseUpdate = InputSystem.updateCount;
        }
        public override float ReadValue() => value;
        public override float EvaluateMagnitude() => Math.Abs(value);
        internal override bool ChangedThisUpdate => changedUpdate == InputSystem.updateCount;
    }

    public class ButtonControl : AxisControl
    {
        internal const float pressPoint = 0.5f;
        public bool isPressed => value >= pressPoint;
        public bool wasPressedThisFrame => pressUpdate == InputSystem.updateCount;
        public bool wasReleasedThisFrame => releaseUpdate == InputSystem.updateCount;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }
        internal override void Build() { x = Add<AxisControl>("x", "X"); y = Add<AxisControl>("y", "Y"); }
        internal virtual void Set(Vector2 _value) { x.Set(_value.x); y.Set(_value.y); }
        public override Vector2 ReadValue() => new Vector2(x.value, y.value);
        public override float EvaluateMagnitude() => ReadValue().magnitude;
    }

    public class StickControl : Vector2Control { }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; private set; }
        public ButtonControl down { get; private set; }
        public ButtonControl left { get; private set; }
        public ButtonControl right { get; private set; }
        /// <summary>
        /// Does not call base.Build, so the inherited x and y stay null, whereas Unity's dpad has x
        /// and y axis children.
        /// </summary>
        internal override void Build()
        {
            up = Add<ButtonControl>("up"); down = Add<ButtonControl>("down");
            left = Add<ButtonControl>("left"); right = Add<ButtonControl>("right");
        }
        internal override void Set(Vector2 _value)
        {
            up.Set(_value.y > 0 ? 1 : 0); down.Set(_value.y < 0 ? 1 : 0);
            right.Set(_value.x > 0 ? 1 : 0); left.Set(_value.x < 0 ? 1 : 0);
        }
        public override Vector2 ReadValue() => new Vector2(right.value - left.value, up.value - down.value);
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        /// <summary>Time (seconds, realtimeSinceStartup) of the latest input update.</summary>
        public static double currentTime { get; internal set; }
    }
}
