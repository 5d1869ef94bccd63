// Stand-in for the ink runtime (Ink.Runtime: Story, StoryState, VariablesState, Choice, Tag, StringValue, Container,
// Pointer), plain C# over System.Text.Json. It runs the plainest part of compiled ink (the JSON inklecate writes,
// {"inkVersion":..,"root":[..],"listDefs":{}}): lines of text ("^text", "\n", glue "<>"), tags (legacy {"#":"tag"}
// and "#".."/#"), choices ({"*":path,"flg":n} with their "str" start/choice-only text, conditions, once-only,
// invisible defaults), diverts ({"->":path}, conditional "c", variable "var", done/end), named sub-containers,
// global and temporary bool/int/float/string/divert variables ({"VAR=":..}, {"temp=":..}, {"VAR?":..}, "global decl"),
// visit counts ({"CNT?":..}, "visit"), evaluation (ev, /ev, out, pop, du, str, /str, choiceCnt, arithmetic, comparison
// and logic operators). Not run: functions, tunnels, threads, sequences/shuffles, lists, external functions; a story
// holding them loads, and reaching one throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ink.Runtime
{
    public class StringValue
    {
        public string value { get; }
        public StringValue(string _value) { value = _value; }
        public override string ToString() => value;
    }

    public class Tag
    {
        public string text { get; }
        public Tag(string _text) { text = _text; }
        public override string ToString() => "# " + text;
    }

    public class Container
    {
        public string name { get; internal set; }
        public List<object> content { get; } = new List<object>();
        internal Dictionary<string, Container> namedContent { get; } = new Dictionary<string, Container>();
        public Container parent { get; internal set; }
        internal int flags;
        internal bool countsVisits => (flags & 1) != 0;
        /// <summary>Path from the root: names where the container has one, else its index.</summary>
        public string path => parent == null ? "" : Join(parent.path, name ?? parent.content.IndexOf(this).ToString());
        internal static string Join(string _a, string _b) => string.IsNullOrEmpty(_a) ? _b : _a + "." + _b;
    }

    public struct Pointer
    {
        public Container container;
        public int index;
        public Pointer(Container _container, int _index) { container = _container; index = _index; }
        public string path => container == null ? null : Container.Join(container.path, index.ToString());
    }

    public class Choice
    {
        public string text { get; internal set; }
        public int index { get; internal set; }
        /// <summary>Path of the container the choice leads to (a string here: no Path type is stood in).</summary>
        public string targetPath { get; internal set; }
        public string sourcePath { get; internal set; }
        internal int originalIndex;
        internal bool invisible;
    }

    // Runtime objects of compiled ink other than text and tags.
    class Cmd { public string name; }
    class Glue { }
    class DivertTarget { public string path; }
    class Divert { public string target; public bool variable, conditional; }
    class ChoicePoint { public string target; public int flags; }
    class VarAssign { public string name; public bool global; }
    class VarRef { public string name; }
    class ReadCount { public string target; }
    class NativeCall { public string op; }

    public class Story
    {
        static readonly HashSet<string> natives = new HashSet<string> { "+", "-", "/", "*", "%", "_", "==", ">", "<", ">=", "<=", "!=", "!", "&&", "||", "MIN", "MAX" };

        readonly Container root;
        public StoryState state { get; }
        public VariablesState variablesState => state.variables;

        /// <summary>
        /// The inkVersion and listDefs fields are never read here. Ink's own Story checks
        /// inkVersion when it loads and throws when it is missing or outside the versions that
        /// runtime supports.
        /// </summary>
        public Story(string _json)
        {
            using (var doc = JsonDocument.Parse(_json))
                root = (Container)Parse(doc.RootElement.GetProperty("root"));
            state = new StoryState(this);
            if (root.namedContent.TryGetValue("global decl", out var decl))
            {
                state.pointer = new Pointer(decl, 0);
                while (state.pointer.container != null) Step();
            }
            ResetToStart();
        }
        void ResetToStart()
        {
            state.pointer = new Pointer(root, 0);
            state.output.Clear(); state.choices.Clear(); state.evalStack.Clear(); state.temps.Clear();
        }

        // ---------------- parsing ----------------
        internal static object Parse(JsonElement _token)
        {
            switch (_token.ValueKind)
            {
                case JsonValueKind.Array: return ParseContainer(_token);
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    var raw = _token.GetRawText();
                    return raw.Contains('.') || raw.Contains('e') || raw.Contains('E') ? (object)float.Parse(raw, CultureInfo.InvariantCulture) : _token.GetInt32();
                case JsonValueKind.String:
                    var s = _token.GetString();
                    if (s.StartsWith("^")) return new StringValue(s.Substring(1));
                    if (s == "\n") return new StringValue("\n");
                    if (s == "<>") return new Glue();
                    if (natives.Contains(s)) return new NativeCall { op = s };
                    return new Cmd { name = s };
                case JsonValueKind.Object:
                    string Str(string _key) => _token.TryGetProperty(_key, out var v) ? v.GetString() : null;
                    bool Has(string _key) => _token.TryGetProperty(_key, out _);
                    if (Has("^->")) return new DivertTarget { path = Str("^->") };
                    if (Has("->")) return new Divert { target = Str("->"), variable = Has("var"), conditional = Has("c") };
                    if (Has("*")) return new ChoicePoint { target = Str("*"), flags = Has("flg") ? _token.GetProperty("flg").GetInt32() : 0 };
                    if (Has("VAR=")) return new VarAssign { name = Str("VAR="), global = true };
                    if (Has("temp=")) return new VarAssign { name = Str("temp=") };
                    if (Has("VAR?")) return new VarRef { name = Str("VAR?") };
                    if (Has("CNT?")) return new ReadCount { target = Str("CNT?") };
                    if (Has("#")) return new Tag(Str("#"));
                    return new Cmd { name = _token.GetRawText() };
                default: return null;
            }
        }
        static Container ParseContainer(JsonElement _array)
        {
            var c = new Container();
            var items = _array.EnumerateArray().ToList();
            for (int i = 0; i < items.Count; i++)
            {
                if (i == items.Count - 1 && items[i].ValueKind != JsonValueKind.Array)
                {
                    if (items[i].ValueKind == JsonValueKind.Object)
                        foreach (var p in items[i].EnumerateObject())
                        {
                            if (p.Name == "#f") c.flags = p.Value.GetInt32();
                            else if (p.Name == "#n") c.name = p.Value.GetString();
                            else { var child = ParseContainer(p.Value); child.name = p.Name; child.parent = c; c.namedContent[p.Name] = child; }
                        }
                    break;
                }
                var obj = Parse(items[i]);
                if (obj is Container sub) sub.parent = c;
                c.content.Add(obj);
            }
            foreach (var sub in c.content.OfType<Container>().Where(x => x.name != null)) c.namedContent[sub.name] = sub;
            return c;
        }

        /// <summary>Resolves a path: absolute from the root, or relative (".^.name") from the container holding the referring object.</summary>
        Pointer Resolve(string _path, Container _from)
        {
            if (string.IsNullOrEmpty(_path)) return new Pointer(root, 0);
            var parts = _path.Split('.');
            var c = parts[0] == "" ? _from : root;
            for (int k = parts[0] == "" ? 2 : 0; k < parts.Length; k++)
            {
                if (parts[k] == "^") c = c.parent;
                else if (int.TryParse(parts[k], out int i))
                {
                    if (i < c.content.Count && c.content[i] is Container sub) c = sub;
                    else return new Pointer(c, i);
                }
                else if (!c.namedContent.TryGetValue(parts[k], out c)) throw new ArgumentException("ink stand-in: no content at path " + _path);
            }
            return new Pointer(c, 0);
        }

        public Pointer PointerAtPath(string _path) => Resolve(_path, root);

        // ---------------- running ----------------
        public bool canContinue => state.pointer.container != null;
        public List<Choice> currentChoices => state.VisibleChoices();
        public string currentText => state.currentText;
        public List<string> currentTags => state.currentTags;

        /// <summary>Runs to the end of the next line (looking ahead past its newline for glue) and returns it.</summary>
        public string Continue()
        {
            if (!canContinue) throw new InvalidOperationException("Can't continue - should check canContinue before calling Continue");
            state.output.Clear();
            string snapshot = null;
            int lineEnd = 0;
            while (canContinue)
            {
                Step();
                if (state.InString) continue;
                if (snapshot == null)
                {
                    if (state.EndsInNewline) { snapshot = state.ToJson(); lineEnd = state.output.Count; }
                }
                else
                {
                    var extra = state.output.Skip(lineEnd).ToList();
                    if (extra.Any(o => o is Glue)) { snapshot = null; continue; }
                    if (extra.Any(o => o is Tag || (o is StringValue sv && sv.value.Trim().Length > 0))) { state.LoadJson(snapshot); break; }
                }
            }
            return currentText;
        }

        public void ChooseChoiceIndex(int _choiceIdx)
        {
            var choice = currentChoices[_choiceIdx];
            state.turnIndex++;
            DivertTo(Resolve(choice.targetPath, root));
            state.choices.Clear();
        }

        /// <summary>
        /// _resetCallstack and _arguments are ignored here. In ink, the arguments are passed to the
        /// knot or function at the path, and the call stack is reset first when _resetCallstack is
        /// true.
        /// </summary>
        public void ChoosePathString(string _path, bool _resetCallstack = true, params object[] _arguments)
        {
            state.choices.Clear();
            state.output.Clear();
            DivertTo(Resolve(_path, root));
        }

        void DivertTo(Pointer _target)
        {
            // Counts a visit to each container entered at its start that the previous position was not already inside.
            var from = new HashSet<Container>();
            for (var c = state.pointer.container; c != null; c = c.parent) from.Add(c);
            if (_target.index == 0)
                for (var c = _target.container; c != null && !from.Contains(c); c = c.parent) Visit(c);
            state.pointer = _target;
            divertedThisStep = true;
        }
        void Visit(Container _c) { if (_c.countsVisits) state.visits[_c.path] = state.VisitCount(_c) + 1; }

        bool divertedThisStep;
        void Step()
        {
            var p = state.pointer;
            object obj = p.index < p.container.content.Count ? p.container.content[p.index] : null;
            while (obj is Container c)
            {
                Visit(c);
                state.pointer = p = new Pointer(c, 0);
                obj = c.content.Count > 0 ? c.content[0] : null;
            }
            divertedThisStep = false;
            if (obj != null && !Perform(obj, p.container))
            {
                if (state.inExpression) state.evalStack.Add(obj);
                else state.Output(obj);
            }
            if (!divertedThisStep && state.pointer.container != null) state.pointer.index++;
            Normalize();
        }

        /// <summary>Steps out of finished containers; running off the end of the flow ends it (or follows an invisible default choice).</summary>
        void Normalize()
        {
            var p = state.pointer;
            while (p.container != null && p.index >= p.container.content.Count)
            {
                var parent = p.container.parent;
                int at = parent == null ? -1 : parent.content.IndexOf(p.container);
                p = at < 0 ? default : new Pointer(parent, at + 1);
            }
            state.pointer = p;
            if (p.container == null && state.choices.Count > 0 && state.VisibleChoices().Count == 0)
            {
                var fallback = state.choices.First(c => c.invisible);
                state.choices.Clear();
                DivertTo(Resolve(fallback.targetPath, root));
                divertedThisStep = false;
            }
        }

        bool Perform(object _obj, Container _in)
        {
            switch (_obj)
            {
                case Divert d:
                    if (d.conditional && !Truthy(state.Pop())) return true;
                    var target = d.target;
                    if (d.variable)
                        target = (state.Get(d.target) as DivertTarget)?.path ?? throw new InvalidOperationException("ink stand-in: variable " + d.target + " holds no divert target");
                    if (target == "DONE" || target == "END") { state.pointer = default; divertedThisStep = true; }
                    else DivertTo(Resolve(target, _in));
                    return true;
                case ChoicePoint cp:
                    var choice = new Choice { sourcePath = state.pointer.path, targetPath = Resolve(cp.target, _in).container.path, originalIndex = state.choices.Count };
                    bool show = (cp.flags & 1) == 0 || Truthy(state.Pop());
                    string onlyText = (cp.flags & 4) != 0 ? state.Pop()?.ToString() : "", startText = (cp.flags & 2) != 0 ? state.Pop()?.ToString() : "";
                    if ((cp.flags & 16) != 0 && state.VisitCount(Resolve(choice.targetPath, root).container) > 0) show = false;
                    choice.text = (startText + onlyText).Trim(' ', '\t');
                    choice.invisible = (cp.flags & 8) != 0;
                    if (show) state.choices.Add(choice);
                    return true;
                case VarAssign va:
                    if (va.global) state.variables[va.name] = state.Pop(); else state.temps[va.name] = state.Pop();
                    return true;
                case VarRef vr: state.evalStack.Add(state.Get(vr.name)); return true;
                case ReadCount rc: state.evalStack.Add(state.VisitCount(Resolve(rc.target, _in).container)); return true;
                case NativeCall nc: state.evalStack.Add(Operate(nc.op)); return true;
                case Cmd cmd: return Command(cmd.name);
                default: return false;
            }
        }

        bool Command(string _name)
        {
            switch (_name)
            {
                case "ev": state.inExpression = true; break;
                case "/ev": state.inExpression = false; break;
                case "out": state.Output(new StringValue(Format(state.Pop()))); break;
                case "pop": state.Pop(); break;
                case "du": state.evalStack.Add(state.evalStack.Last()); break;
                case "nop": break;
                case "str": case "#": state.output.Add(new Cmd { name = _name }); state.inExpression = false; break;
                case "/str":
                case "/#":
                    int start = state.output.FindLastIndex(o => o is Cmd);
                    var text = string.Concat(state.output.Skip(start + 1).OfType<StringValue>().Select(s => s.value));
                    bool wasStr = ((Cmd)state.output[start]).name == "str";
                    state.output.RemoveRange(start, state.output.Count - start);
                    if (wasStr) { state.inExpression = true; state.evalStack.Add(new StringValue(text)); }
                    else state.Output(new Tag(text.Trim()));
                    break;
                case "done": case "end": state.pointer = default; divertedThisStep = true; break;
                case "visit": state.evalStack.Add(state.VisitCount(state.pointer.container) - 1); break;
                case "choiceCnt": state.evalStack.Add(state.choices.Count); break;
                // Functions, tunnels, threads, sequences, lists, external calls: loaded, but not run.
                default: throw new NotSupportedException("ink stand-in does not run " + _name);
            }
            return true;
        }

        static bool Truthy(object _v) => _v is bool b ? b : _v is int i ? i != 0 : _v is float f ? f != 0 : _v is StringValue s ? s.value.Length > 0 : _v != null;
        static string Format(object _v) => _v is float f ? f.ToString(CultureInfo.InvariantCulture) : _v is bool b ? (b ? "true" : "false") : _v?.ToString() ?? "";

        object Operate(string _op)
        {
            if (_op == "!" || _op == "_")
            {
                var v = state.Pop();
                return _op == "!" ? (object)!Truthy(v) : v is float f ? (object)-f : -(v is bool bb ? (bb ? 1 : 0) : (int)v);
            }
            object b = state.Pop(), a = state.Pop();
            if (_op == "&&") return Truthy(a) && Truthy(b);
            if (_op == "||") return Truthy(a) || Truthy(b);
            if (a is StringValue || b is StringValue)
            {
                string sa = Format(a), sb = Format(b);
                return _op == "+" ? new StringValue(sa + sb) : _op == "==" ? (object)(sa == sb) : _op == "!=" ? (object)(sa != sb) : throw new NotSupportedException("ink stand-in: string " + _op);
            }
            if (a is DivertTarget || b is DivertTarget) return _op == "==" ? (object)((a as DivertTarget)?.path == (b as DivertTarget)?.path) : (a as DivertTarget)?.path != (b as DivertTarget)?.path;
            bool asFloat = a is float || b is float;
            double x = Convert.ToDouble(a is bool ba ? (ba ? 1 : 0) : a), y = Convert.ToDouble(b is bool bb2 ? (bb2 ? 1 : 0) : b);
            object Num(double _r) => asFloat ? (object)(float)_r : (int)_r;
            switch (_op)
            {
                case "+": return Num(x + y);
                case "-": return Num(x - y);
                case "*": return Num(x * y);
                case "/": return asFloat ? Num(x / y) : (int)x / (int)y;
                case "%": return asFloat ? Num(x % y) : (int)x % (int)y;
                case "==": return x == y;
                case "!=": return x != y;
                case "<": return x < y;
                case ">": return x > y;
                case "<=": return x <= y;
                case ">=": return x >= y;
                case "MIN": return Num(Math.Min(x, y));
                default: return Num(Math.Max(x, y));
            }
        }
    }

    public class VariablesState : IEnumerable<string>
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>Global variables: bool, int, float or string values.</summary>
        public object this[string _name]
        {
            get => values.TryGetValue(_name, out var v) ? (v is StringValue s ? s.value : v) : null;
            // Any name is stored here, even one the story never declared. Ink's VariablesState
            // throws when assigning to a variable the story does not declare.
            set => values[_name] = value is string s ? new StringValue(s) : value is double d ? (float)d : value;
        }
        public bool Contains(string _name) => values.ContainsKey(_name);
        public IEnumerator<string> GetEnumerator() => values.Keys.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StoryState
    {
        readonly Story story;
        internal Pointer pointer;
        internal bool inExpression;
        internal int turnIndex;
        internal readonly List<object> output = new List<object>();
        internal readonly List<object> evalStack = new List<object>();
        internal readonly List<Choice> choices = new List<Choice>();
        internal readonly Dictionary<string, object> temps = new Dictionary<string, object>();
        internal readonly Dictionary<string, int> visits = new Dictionary<string, int>();
        internal readonly VariablesState variables = new VariablesState();
        internal StoryState(Story _story) { story = _story; }

        public string currentPathString => pointer.path;

        internal object Pop() { var v = evalStack[evalStack.Count - 1]; evalStack.RemoveAt(evalStack.Count - 1); return v; }
        internal object Get(string _name) => temps.TryGetValue(_name, out var t) ? t : variables.values.TryGetValue(_name, out var g) ? g : null;
        internal int VisitCount(Container _c) => visits.TryGetValue(_c.path, out var n) ? n : 0;
        internal bool InString => output.Any(o => o is Cmd);
        internal bool EndsInNewline
        {
            get
            {
                for (int i = output.Count - 1; i >= 0 && !(output[i] is Cmd); i--)
                    if (output[i] is StringValue s) { if (s.value == "\n") return true; if (s.value.Trim().Length > 0) return false; }
                return false;
            }
        }
        internal List<Choice> VisibleChoices()
        {
            var list = choices.Where(c => !c.invisible).ToList();
            for (int i = 0; i < list.Count; i++) list[i].index = i;
            return list;
        }

        /// <summary>Adds to the output as ink does: a newline only follows content and never repeats; glue drops the
        /// newlines before it and after it until the next text.</summary>
        internal void Output(object _obj)
        {
            if (_obj is StringValue s)
            {
                bool glued = false;
                for (int i = output.Count - 1; i >= 0 && !(output[i] is Cmd c && c.name == "str"); i--) if (output[i] is Glue) { glued = true; break; }
                if (glued && s.value == "\n") return;
                if (glued && s.value.Trim().Length > 0) output.RemoveAll(o => o is Glue);
                if (!glued && s.value == "\n" && (EndsInNewline || !output.Any(o => o is StringValue))) return;
            }
            else if (_obj is Glue)
                while (output.Count > 0 && output[output.Count - 1] is StringValue t && t.value == "\n") output.RemoveAt(output.Count - 1);
            output.Add(_obj);
        }

        internal string currentText
        {
            get
            {
                var text = string.Concat(output.OfType<StringValue>().Select(s => s.value));
                text = Regex.Replace(text, "[ \t]{2,}", " ");
                return string.Join("\n", text.Split('\n').Select(l => l.Trim(' ', '\t')));
            }
        }
        internal List<string> currentTags => output.OfType<Tag>().Select(t => t.text).ToList();

        // ---------------- save / load ----------------
        static void WriteValue(Utf8JsonWriter _w, object _v)
        {
            switch (_v)
            {
                case bool b: _w.WriteBooleanValue(b); break;
                case int i: _w.WriteNumberValue(i); break;
                case float f: _w.WriteRawValue(f.ToString("0.0######", CultureInfo.InvariantCulture)); break;
                case StringValue s: _w.WriteStringValue("^" + s.value); break;
                case Tag t: _w.WriteStartObject(); _w.WriteString("#", t.text); _w.WriteEndObject(); break;
                case Glue _: _w.WriteStringValue("<>"); break;
                case Cmd c: _w.WriteStringValue(c.name); break;
                case DivertTarget d: _w.WriteStartObject(); _w.WriteString("^->", d.path); _w.WriteEndObject(); break;
                default: _w.WriteNullValue(); break;
            }
        }
        static void WriteDict<T>(Utf8JsonWriter _w, string _name, Dictionary<string, T> _d, Action<T> _write)
        {
            _w.WriteStartObject(_name);
            foreach (var kv in _d) { _w.WritePropertyName(kv.Key); _write(kv.Value); }
            _w.WriteEndObject();
        }

        /// <summary>Saves the position, variables, visit counts, current output and choices.</summary>
        public string ToJson()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream))
                {
                    // This layout is specific to this runtime. Ink's own StoryState.ToJson writes
                    // a different one that carries its save version, call stack and flows, so a
                    // save from either cannot be loaded by the other.
                    w.WriteStartObject();
                    if (pointer.container == null) w.WriteNull("pointer"); else w.WriteString("pointer", pointer.path);
                    w.WriteBoolean("inExpression", inExpression);
                    w.WriteNumber("turnIndex", turnIndex);
                    WriteDict(w, "variables", variables.values, v => WriteValue(w, v));
                    WriteDict(w, "temps", temps, v => WriteValue(w, v));
                    WriteDict(w, "visits", visits, v => w.WriteNumberValue(v));
                    w.WriteStartArray("output"); foreach (var o in output) WriteValue(w, o); w.WriteEndArray();
                    w.WriteStartArray("evalStack"); foreach (var o in evalStack) WriteValue(w, o); w.WriteEndArray();
                    w.WriteStartArray("choices");
                    foreach (var c in choices)
                    {
                        w.WriteStartObject();
                        w.WriteString("text", c.text); w.WriteString("targetPath", c.targetPath); w.WriteString("sourcePath", c.sourcePath);
                        w.WriteNumber("originalIndex", c.originalIndex); w.WriteBoolean("invisible", c.invisible);
                        w.WriteEndObject();
                    }
                    w.WriteEndArray();
                    w.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void LoadJson(string _json)
        {
            using (var doc = JsonDocument.Parse(_json))
            {
                var r = doc.RootElement;
                var p = r.GetProperty("pointer");
                pointer = p.ValueKind == JsonValueKind.Null ? default : PointerFromPath(p.GetString());
                inExpression = r.GetProperty("inExpression").GetBoolean();
                turnIndex = r.GetProperty("turnIndex").GetInt32();
                variables.values.Clear(); temps.Clear(); visits.Clear(); output.Clear(); evalStack.Clear(); choices.Clear();
                foreach (var v in r.GetProperty("variables").EnumerateObject()) variables.values[v.Name] = Story.Parse(v.Value);
                foreach (var v in r.GetProperty("temps").EnumerateObject()) temps[v.Name] = Story.Parse(v.Value);
                foreach (var v in r.GetProperty("visits").EnumerateObject()) visits[v.Name] = v.Value.GetInt32();
                foreach (var o in r.GetProperty("output").EnumerateArray()) output.Add(Story.Parse(o));
                foreach (var o in r.GetProperty("evalStack").EnumerateArray()) evalStack.Add(Story.Parse(o));
                foreach (var c in r.GetProperty("choices").EnumerateArray())
                    choices.Add(new Choice { text = c.GetProperty("text").GetString(), targetPath = c.GetProperty("targetPath").GetString(),
                        sourcePath = c.GetProperty("sourcePath").GetString(), originalIndex = c.GetProperty("originalIndex").GetInt32(), invisible = c.GetProperty("invisible").GetBoolean() });
            }
        }
        Pointer PointerFromPath(string _path)
        {
            int dot = _path.LastIndexOf('.');
            var container = dot < 0 ? story.PointerAtPath("").container : story.PointerAtPath(_path.Substring(0, dot)).container;
            return new Pointer(container, int.Parse(_path.Substring(dot + 1)));
        }
    }
}
