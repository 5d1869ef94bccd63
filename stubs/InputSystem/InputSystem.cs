// Stand-in for the Unity Input System's InputSystem, InputControlPath and InputBinding (UnityEngine.InputSystem):
// plain C#. One keyboard, one mouse and one gamepad exist; InputSystem.Update runs at UnityEngine.Host.BeforeFrame,
// applying the host's queued changes, then updating enabled actions and running rebinding operations.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> deviceList = new List<InputDevice>();
        static readonly List<Action> pending = new List<Action>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static int updateCount;

        public static IReadOnlyList<InputDevice> devices => deviceList;
        public static event Action onAfterUpdate;

        /// <summary>
        /// A gamepad is always added here, whether or not one is connected; Unity adds a Gamepad
        /// only when one is reported.
        /// </summary>
        static InputSystem()
        {
            AddDevice<Keyboard>().native = true;
            AddDevice<Mouse>().native = true;
            AddDevice<Gamepad>();
            Host.BeforeFrame += Update;
        }

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T { name = typeof(T).Name, displayName = typeof(T).Name };
            d.device = d;
            d.Build();
            deviceList.Add(d);
            return d;
        }
        internal static T Current<T>() where T : InputDevice => deviceList.OfType<T>().LastOrDefault();
        internal static void Queue(Action _change) { lock (pending) pending.Add(_change); }

        /// <summary>One input update: queued host changes, then actions, then rebinds, then onAfterUpdate.</summary>
        public static void Update()
        {
            updateCount++;
            InputState.currentTime = Time.realtimeSinceStartup;
            Action[] changes;
            lock (pending) { changes = pending.ToArray(); pending.Clear(); }
            foreach (var d in deviceList) d.BeginUpdate();
            foreach (var change in changes) change();
            foreach (var d in deviceList) d.EndUpdate();
            foreach (var a in enabledActions.ToList()) a.UpdateState();
            foreach (var r in rebinds.ToList()) r.Poll();
            onAfterUpdate?.Invoke();
        }

        /// <summary>A new session (Host.Reset): the old session's actions and rebinds are gone.</summary>
        internal static void ResetState()
        {
            foreach (var a in enabledActions.ToList()) a.Disable();
            rebinds.Clear();
        }

        /// <summary>Every control on the current devices that the path names.</summary>
        internal static IEnumerable<InputControl> FindControls(string _path) =>
            string.IsNullOrEmpty(_path) ? Enumerable.Empty<InputControl>()
            : deviceList.SelectMany(d => new InputControl[] { d }.Concat(d.AllControls())).Where(c => InputControlPath.Matches(_path, c));
    }

    public static class InputControlPath
    {
        static string[] Parts(string _path) => _path.Trim('/').Split('/');
        static List<InputControl> Chain(InputControl _control)
        {
            var chain = new List<InputControl>();
            for (var c = _control; c != null; c = c.parent) chain.Insert(0, c);
            return chain;
        }
        /// <summary>
        /// Only '*', a plain name or a '&lt;Layout&gt;' part at the device position is understood;
        /// a layout part deeper in the path never matches here, and usage '{...}' or display-name
        /// '#(...)' parts, which Unity paths allow, are compared as plain names.
        /// </summary>
        static bool PartMatches(string _part, InputControl _control, bool _isDevice)
        {
            if (_part == "*") return true;
            if (_part.StartsWith("<"))
                return _isDevice && string.Equals(_part.Trim('<', '>'), _control.GetType().Name, StringComparison.OrdinalIgnoreCase);
            return string.Equals(_part, _control.name, StringComparison.OrdinalIgnoreCase);
        }
        static bool MatchesParts(string _path, InputControl _control, bool _prefix)
        {
            if (string.IsNullOrEmpty(_path) || _control == null) return false;
            var parts = Parts(_path);
            var chain = Chain(_control);
            if (parts.Length > chain.Count || (!_prefix && parts.Length != chain.Count)) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!PartMatches(parts[i], chain[i], i == 0)) return false;
            return true;
        }
        public static bool Matches(string _expected, InputControl _control) => MatchesParts(_expected, _control, false);
        public static bool MatchesPrefix(string _expected, InputControl _control) => MatchesParts(_expected, _control, true);
        /// <summary>"&lt;Keyboard&gt;/space" gives "Space", "&lt;Mouse&gt;/leftButton" gives "Left Button".</summary>
        public static string ToHumanReadableString(string _path)
        {
            if (string.IsNullOrEmpty(_path)) return "";
            var control = InputSystem.FindControls(_path).FirstOrDefault();
            if (control != null)
            {
                var names = new List<string>();
                for (var c = control; c != null && !(c is InputDevice); c = c.parent) names.Insert(0, c.displayName);
                return string.Join("/", names);
            }
            return string.Join("/", Parts(_path).Skip(1).Select(InputControl.Humanize));
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public InputBinding(string _path, string _action = null) : this() { path = _path; action = _action; }
        public string ToDisplayString() => InputControlPath.ToHumanReadableString(effectivePath);
        public override string ToString() => $"{action}:{effectivePath}";
    }
}
