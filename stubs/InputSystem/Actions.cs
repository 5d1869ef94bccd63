// Stand-in for the Unity Input System's actions (InputAction, InputActionMap, InputActionRebindingExtensions and its
// RebindingOperation): plain C#. An enabled action resolves its bindings' effective paths against the devices at each
// input update; composites "2DVector" and "ButtonWithOneModifier" and the processors AxisDeadzone/StickDeadzone are
// evaluated. A rebinding operation takes the next control the host presses and applies it as the binding's override
// (or, when adding, as a new binding).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputActionMap : IDisposable
    {
        readonly List<InputAction> actionList = new List<InputAction>();
        public string name { get; }
        public IReadOnlyList<InputAction> actions => actionList;
        public InputActionMap(string _name = null) { name = _name; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            var action = new InputAction(name, type, binding, interactions, processors, expectedControlType) { actionMap = this };
            actionList.Add(action);
            return action;
        }
        public InputAction FindAction(string _nameOrId, bool _throwIfNotFound = false)
        {
            // Only a case-insensitive match on the action name is tried here. Unity's FindAction
            // also accepts an action ID and a "map/action" name.
            var found = actionList.FirstOrDefault(a => string.Equals(a.name, _nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && _throwIfNotFound) throw new ArgumentException($"No action '{_nameOrId}' in map '{name}'");
            return found;
        }
        /// <summary>
        /// A missing action throws ArgumentException in this stub, whereas Unity's indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public InputAction this[string _actionNameOrId] => FindAction(_actionNameOrId, true);
        public void Enable() { foreach (var a in actionList) a.Enable(); }
        public void Disable() { foreach (var a in actionList) a.Disable(); }
        public void Dispose() => Disable();
    }

    public class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        readonly string processors;
        object value;
        int triggeredUpdate = -1;

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public bool triggered => enabled && triggeredUpdate == InputSystem.updateCount;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name; this.type = type; this.processors = processors; this.expectedControlType = expectedControlType;
            // The interactions argument is ignored here, while Unity attaches it to the binding it
            // creates from binding. The groups argument of AddAction is dropped in the same way.
            if (binding != null) AddBinding(binding);
        }

        public InputAction AddBinding(string _path)
        {
            bindingList.Add(new InputBinding(_path, name));
            return this;
        }
        public CompositeSyntax AddCompositeBinding(string _composite)
        {
            bindingList.Add(new InputBinding(_composite, name) { isComposite = true });
            return new CompositeSyntax { action = this };
        }
        public struct CompositeSyntax
        {
            internal InputAction action;
            public CompositeSyntax With(string _part, string _path)
            {
                action.bindingList.Add(new InputBinding(_path, action.name) { name = _part, isPartOfComposite = true });
                return this;
            }
        }

        public void ApplyBindingOverride(int _bindingIndex, string _path)
        {
            var b = bindingList[_bindingIndex];
            b.overridePath = _path;
            bindingList[_bindingIndex] = b;
        }
        public void RemoveBindingOverride(int _bindingIndex) => ApplyBindingOverride(_bindingIndex, null);

        /// <summary>Display string of one binding; a composite shows its parts joined with '/'.</summary>
        public string GetBindingDisplayString(int _bindingIndex)
        {
            if (!bindingList[_bindingIndex].isComposite) return bindingList[_bindingIndex].ToDisplayString();
            return string.Join("/", bindingList.Skip(_bindingIndex + 1).TakeWhile(b => b.isPartOfComposite).Select(b => b.ToDisplayString()));
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
        }
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            phase = InputActionPhase.Disabled;
            activeControl = null;
            value = null;
            InputSystem.enabledActions.Remove(this);
        }

        /// <summary>
        /// A stored value of another type gives default in this stub, where Unity throws
        /// InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        static float Magnitude(object _value) => _value is Vector2 v ? v.magnitude : _value is float f ? Math.Abs(f) : 0;

        /// <summary>Value of each binding (or composite) and the control that drives it.</summary>
        IEnumerable<(object value, InputControl control, bool changed)> Candidates()
        {
            for (int i = 0; i < bindingList.Count; i++)
            {
                var b = bindingList[i];
                if (b.isPartOfComposite) continue;
                if (b.isComposite)
                {
                    var parts = bindingList.Skip(i + 1).TakeWhile(p => p.isPartOfComposite)
                        .Select(p => (p.name, control: InputSystem.FindControls(p.effectivePath).FirstOrDefault())).ToList();
                    float Part(string _n) => parts.Where(p => string.Equals(p.name, _n, StringComparison.OrdinalIgnoreCase) && p.control != null)
                        .Select(p => p.control.EvaluateMagnitude()).DefaultIfEmpty(0).Max();
                    var changedPart = parts.Select(p => p.control).FirstOrDefault(c => c != null && c.ChangedThisUpdate);
                    var lead = changedPart ?? parts.Select(p => p.control).FirstOrDefault(c => c != null && c == activeControl)
                        ?? parts.Select(p => p.control).FirstOrDefault(c => c != null && c.EvaluateMagnitude() > 0);
                    object v;
                    // Any composite other than 2DVector is evaluated as ButtonWithOneModifier
                    // here, whereas Unity evaluates other composites such as 1DAxis by their own
                    // rules.
                    if (string.Equals(b.path, "2DVector", StringComparison.OrdinalIgnoreCase))
                    {
                        var vec = new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down"));
                        v = vec.magnitude > 1 ? vec.normalized : vec;
                    }
                    else
                        v = Part("Modifier") >= ButtonControl.pressPoint ? Part("Button") : 0f;
                    yield return (v, lead, changedPart != null);
                }
                else
                    foreach (var c in InputSystem.FindControls(b.effectivePath))
                        yield return (Process(c.ReadValueAsObject()), c, c.ChangedThisUpdate);
            }
        }

        object Process(object _value)
        {
            if (string.IsNullOrEmpty(processors) || _value == null) return _value;
            foreach (var p in processors.Split(';'))
            {
                var open = p.IndexOf('(');
                var kind = open < 0 ? p : p.Substring(0, open);
                var args = open < 0 ? new Dictionary<string, float>() : p.Substring(open + 1).TrimEnd(')').Split(',')
                    .Select(a => a.Split('=')).ToDictionary(a => a[0].Trim(), a => float.Parse(a[1], CultureInfo.InvariantCulture));
                float min = args.TryGetValue("min", out var mn) ? mn : 0.125f, max = args.TryGetValue("max", out var mx) ? mx : 0.925f;
                float Dead(float _m) => _m < min ? 0 : _m > max ? 1 : (_m - min) / (max - min);
                // Only AxisDeadzone and StickDeadzone have an effect in this stub. Unity also
                // applies its other built-in processors, such as invert, scale and normalize,
                // which this loop passes over unchanged.
                if (kind == "AxisDeadzone" && _value is float f) _value = Math.Sign(f) * Dead(Math.Abs(f));
                else if (kind == "StickDeadzone" && _value is Vector2 v) _value = v.magnitude <= 0 ? v : v.normalized * Dead(v.magnitude);
            }
            return _value;
        }

        internal void UpdateState()
        {
            var candidates = Candidates().ToList();
            if (type == InputActionType.PassThrough)
            {
                // Every change of a bound control performs the action with that control's value.
                var changed = candidates.Where(c => c.changed && c.control != null).ToList();
                if (changed.Count == 0) return;
                var pick = changed.OrderByDescending(c => Magnitude(c.value)).First();
                activeControl = pick.control;
                value = pick.value;
                phase = InputActionPhase.Performed;
                triggeredUpdate = InputSystem.updateCount;
                return;
            }
            // Button/Value: driven by the most actuated bound control; performed when it crosses the press point.
            var best = candidates.Where(c => c.control != null).OrderByDescending(c => Magnitude(c.value)).FirstOrDefault();
            float magnitude = Magnitude(best.value);
            bool actuated = type == InputActionType.Button ? magnitude >= ButtonControl.pressPoint : magnitude > 0;
            if (actuated)
            {
                activeControl = best.control;
                value = best.value;
                if (phase != InputActionPhase.Performed)
                {
                    phase = InputActionPhase.Performed;
                    triggeredUpdate = InputSystem.updateCount;
                }
            }
            else if (phase == InputActionPhase.Performed)
            {
                phase = InputActionPhase.Waiting;
                activeControl = null;
                value = null;
            }
        }

        public InputActionRebindingExtensions.RebindingOperation PerformInteractiveRebinding(int _bindingIndex = -1) =>
            new InputActionRebindingExtensions.RebindingOperation { action = this, bindingIndex = _bindingIndex };
        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;
    }

    public static class InputActionRebindingExtensions
    {
        public class RebindingOperation : IDisposable
        {
            readonly List<string> excluded = new List<string>();
            string cancelPath, matchPath, controlType;
            bool addNew;

            public InputAction action { get; internal set; }
            internal int bindingIndex;
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            /// <summary>
            /// The group argument is ignored here, while Unity puts the added binding in that
            /// binding group.
            /// </summary>
            public RebindingOperation WithRebindAddingNewBinding(string _group = null) { addNew = true; return this; }
            public RebindingOperation WithControlsHavingToMatchPath(string _path) { matchPath = _path; return this; }
            public RebindingOperation WithExpectedControlType(string _layoutName) { controlType = _layoutName; return this; }
            public RebindingOperation WithCancelingThrough(string _path) { cancelPath = _path; return this; }
            public RebindingOperation WithControlsExcluding(string _path) { excluded.Add(_path); return this; }

            public RebindingOperation Start()
            {
                // Unity throws InvalidOperationException when the action being rebound is enabled,
                // but this stub starts regardless.
                started = true; completed = false; canceled = false;
                if (!InputSystem.rebinds.Contains(this)) InputSystem.rebinds.Add(this);
                return this;
            }
            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true;
                InputSystem.rebinds.Remove(this);
            }
            public void Dispose() => InputSystem.rebinds.Remove(this);

            bool TypeFits(InputControl _c) =>
                string.IsNullOrEmpty(controlType) ? _c is AxisControl || _c is Vector2Control
                : string.Equals(controlType, "Button", StringComparison.OrdinalIgnoreCase) ? _c is ButtonControl
                : string.Equals(controlType, "Vector2", StringComparison.OrdinalIgnoreCase) ? _c is Vector2Control
                : string.Equals(controlType, "Axis", StringComparison.OrdinalIgnoreCase) && _c is AxisControl;

            /// <summary>Looks at the controls actuated in this input update; the first that fits completes the rebind.</summary>
            internal void Poll()
            {
                foreach (var device in InputSystem.devices)
                    foreach (var c in device.AllControls())
                    {
                        if (c.synthetic || c.noisy || !c.ChangedThisUpdate || !c.IsPressed()) continue;
                        if (cancelPath != null && InputControlPath.Matches(cancelPath, c)) { Cancel(); return; }
                        if (excluded.Any(p => InputControlPath.Matches(p, c))) continue;
                        if (matchPath != null && !InputControlPath.MatchesPrefix(matchPath, c)) continue;
                        if (!TypeFits(c)) continue;
                        if (c.parent is Vector2Control && !(c.parent is DpadControl) && TypeFits(c.parent)) continue;
                        Complete(c);
                        return;
                    }
            }

            void Complete(InputControl _control)
            {
                var path = "<" + _control.device.GetType().Name + ">" + _control.path.Substring(_control.device.path.Length);
                if (addNew || bindingIndex < 0) action.AddBinding(path);
                else action.ApplyBindingOverride(bindingIndex, path);
                completed = true;
                InputSystem.rebinds.Remove(this);
            }
        }
    }
}
