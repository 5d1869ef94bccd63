using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// The game's toolbox: logging by channel, and helpers for text, numbers, lists, vectors,
/// transforms, pooling and the cursor. The grid and geometry queries are in Dev.Grid.cs.
/// </summary>
public static partial class Dev
{
    /// <summary>
    /// Assets that can bring themselves up to date; true when something changed.
    /// </summary>
    public interface IAutoRefresh
    {
        bool AutoRefresh();
    }

    #region Logging

    /// <summary>
    /// Channels whose Log calls are printed, besides DebugManager.tempLogChannel.
    /// </summary>
    public static readonly HashSet<string> channels = new HashSet<string>();

    /// <summary>
    /// Logging to this channel always prints, as an error.
    /// </summary>
    public const string errorChannel = "Error";

    public static bool ChannelIsOn(string _channel)
    {
        return channels.Contains(_channel)
            || (Managers.Debug != null && !string.IsNullOrEmpty(Managers.Debug.tempLogChannel) && Managers.Debug.tempLogChannel == _channel);
    }

    public static void Log(string _channel, params object[] _message)
    {
        if (_channel == errorChannel)
        {
            Debug.LogError(Join(_channel, _message));
        }
        else if (ChannelIsOn(_channel))
        {
            Debug.Log(Join(_channel, _message));
        }
    }

    public static void LogSingle(string _message, string _channel)
    {
        Log(_channel, _message);
    }

    public static void LogFormat(string _channel, string _format, params object[] _args)
    {
        Log(_channel, string.Format(_format, _args));
    }

    /// <summary>
    /// Warnings and errors always print, whatever the channel; the first item is usually it.
    /// </summary>
    public static void LogWarning(params object[] _message)
    {
        Debug.LogWarning(Join(null, _message));
    }

    public static void LogError(params object[] _message)
    {
        Debug.LogError(Join(null, _message));
    }

    /// <summary>
    /// Pauses the editor when the channel is on, to step through a timing.
    /// </summary>
    public static void PauseIfChannel(string _channel)
    {
        if (ChannelIsOn(_channel))
        {
            Debug.Break();
        }
    }

    static string Join(string _channel, object[] _message)
    {
        StringBuilder _builder = new StringBuilder();
        if (_channel != null)
        {
            _builder.Append('[').Append(_channel).Append("] ");
        }
        for (int i = 0; i < _message.Length; i++)
        {
            if (i > 0)
            {
                _builder.Append(' ');
            }
            _builder.Append(ConvertObjectForLogging(_message[i]));
        }
        return _builder.ToString();
    }

    /// <summary>
    /// Text for a logged value: "null" for null or destroyed objects, a Unity object's name, and
    /// collections as [a, b].
    /// </summary>
    public static string ConvertObjectForLogging(object _object)
    {
        if (_object == null || (_object is Object _unityObject && _unityObject == null))
        {
            return "null";
        }
        if (_object is string _string)
        {
            return _string;
        }
        if (_object is Object _named)
        {
            return _named.name;
        }
        if (_object is IEnumerable _items)
        {
            return "[" + string.Join(", ", _items.Cast<object>().Select(ConvertObjectForLogging)) + "]";
        }
        return _object.ToString();
    }

    #endregion

    #region Text

    public static string Quote(object _text) => "\"" + ConvertObjectForLogging(_text) + "\"";

    public static string NonNullString(this string _text) => _text ?? "";

    public static string TextInColour(string _text, Color _colour)
    {
        Color32 _c = _colour;
        return $"<color=#{_c.r:X2}{_c.g:X2}{_c.b:X2}{_c.a:X2}>{_text}</color>";
    }

    /// <summary>
    /// A rich-text space _em wide; by default it is kept on the line with its neighbours.
    /// </summary>
    public static string SpaceTagEm(float _em, bool _noBreak = true)
    {
        string _space = $"<space={_em.ToString(System.Globalization.CultureInfo.InvariantCulture)}em>";
        return _noBreak ? "\u2060" + _space + "\u2060" : _space;
    }

    /// <summary>
    /// "1 turn", "2 turns"; or "2 abilities" given the plural.
    /// </summary>
    public static string CountStringPluralised(this int _count, string _noun, string _plural = null)
    {
        return _count + " " + (_count == 1 ? _noun : _plural ?? _noun + "s");
    }

    /// <summary>
    /// The text with how many are left, while any are: "Seal all doors (2 left)".
    /// </summary>
    public static string CountAddendumString(string _text, int _count)
    {
        return _count > 0 ? $"{_text} ({_count} left)" : _text;
    }

    public static string EndOfTurnCountText(string _text, int _turn) => $"{_text} end of turn {_turn}";

    /// <summary>
    /// "3" or "2-4"; a positive _spaceEm puts rich-text spaces around the dash.
    /// </summary>
    public static string RangeString(int _min, int _max, float _spaceEm = 0f)
    {
        if (_min == _max)
        {
            return _min.ToString();
        }
        string _space = _spaceEm > 0f ? SpaceTagEm(_spaceEm, false) : "";
        return _min + _space + "-" + _space + _max;
    }

    public static string ToMinuteString(float _seconds) => Mathf.FloorToInt(_seconds / 60f) + " min";

    public static string ToMinuteSecondString(float _seconds)
    {
        int _total = Mathf.Max(0, Mathf.FloorToInt(_seconds));
        return $"{_total / 60}:{_total % 60:00}";
    }

    public static string ListToString(IEnumerable _items, bool _brackets = true, string _separator = ", ")
    {
        string _joined = string.Join(_separator, _items.Cast<object>().Select(ConvertObjectForLogging));
        return _brackets ? "[" + _joined + "]" : _joined;
    }

    /// <summary>
    /// Keeps letters, digits, spaces, '-' and '_', so the text can name a file or a save key.
    /// </summary>
    public static string NormalizeString(string _text)
    {
        return new string(_text.Where(_c => char.IsLetterOrDigit(_c) || _c == ' ' || _c == '-' || _c == '_').ToArray()).Trim();
    }

    public static string NormalizeStringNoWhitespace(string _text, bool _lowercase = false)
    {
        string _result = NormalizeString(_text).Replace(" ", "");
        return _lowercase ? _result.ToLowerInvariant() : _result;
    }

    /// <summary>
    /// The number the text starts with ("03_Lobby" gives 3), or -1 when it starts with no digit.
    /// </summary>
    public static int GetIntegerPrefix(string _text)
    {
        string _digits = new string(_text.TakeWhile(char.IsDigit).ToArray());
        return _digits.Length > 0 && int.TryParse(_digits, out int _value) ? _value : -1;
    }

    public static int LevenshteinDistance(string _a, string _b)
    {
        int[,] _d = new int[_a.Length + 1, _b.Length + 1];
        for (int i = 0; i <= _a.Length; i++)
        {
            _d[i, 0] = i;
        }
        for (int j = 0; j <= _b.Length; j++)
        {
            _d[0, j] = j;
        }
        for (int i = 1; i <= _a.Length; i++)
        {
            for (int j = 1; j <= _b.Length; j++)
            {
                int _cost = _a[i - 1] == _b[j - 1] ? 0 : 1;
                _d[i, j] = Math.Min(Math.Min(_d[i - 1, j] + 1, _d[i, j - 1] + 1), _d[i - 1, j - 1] + _cost);
            }
        }
        return _d[_a.Length, _b.Length];
    }

    public static void SetTextIfNotAlreadySame(TMP_Text _textComponent, string _text)
    {
        if (_textComponent.text != _text)
        {
            _textComponent.text = _text;
        }
    }

    #endregion

    #region Files

    /// <summary>
    /// Writes a gzip copy beside the file and returns its path.
    /// </summary>
    public static string CompressFile(string _path)
    {
        string _compressed = _path + ".gz";
        using (FileStream _source = File.OpenRead(_path))
        using (FileStream _target = File.Create(_compressed))
        using (GZipStream _zip = new GZipStream(_target, CompressionMode.Compress))
        {
            _source.CopyTo(_zip);
        }
        return _compressed;
    }

    public static int LineCountStartingWith(string _path, string _start)
    {
        return File.ReadLines(_path).Count(_line => _line.TrimStart().StartsWith(_start));
    }

    #endregion

    #region Numbers

    /// <summary>
    /// Sort results for Comparison and CompareTo.
    /// </summary>
    public const int comesBefore = -1;
    public const int comesAfter = 1;

    public static bool ApproximatelyEqual(float _a, float _b, float _tolerance = 0.0001f) => Mathf.Abs(_a - _b) < _tolerance;

    public static bool RandomChance(float _chance) => Random.value < _chance;

    public static float Remap(float _value, float _fromA, float _fromB, float _toA, float _toB)
    {
        return _toA + (_value - _fromA) / (_fromB - _fromA) * (_toB - _toA);
    }

    public static float RemapClamped(float _value, float _fromA, float _fromB, float _toA, float _toB)
    {
        return Mathf.Lerp(_toA, _toB, Mathf.InverseLerp(_fromA, _fromB, _value));
    }

    /// <summary>
    /// Goes smoothly between 0 and 1, _frequency times a second.
    /// </summary>
    public static float Oscilate(float _frequency)
    {
        return (Mathf.Sin(Time.time * _frequency * 2f * Mathf.PI) + 1f) / 2f;
    }

    public static int GetClosest(int _value, int[] _options) => _options.OrderBy(_option => Math.Abs(_option - _value)).First();

    public static float GetClosest(float _value, float[] _options) => _options.OrderBy(_option => Math.Abs(_option - _value)).First();

    #endregion

    #region Collections

    public static T[] CreateArray<T>(this int _length, T _value) => Enumerable.Repeat(_value, _length).ToArray();

    public static T GetRandomElementFromList<T>(IList<T> _list)
    {
        return _list.Count == 0 ? default : _list[Random.Range(0, _list.Count)];
    }

    public static T GetRandomElementFromArray<T>(T[] _array) => GetRandomElementFromList(_array);

    public static void ShuffleList<T>(this IList<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T _swap = _list[i];
            _list[i] = _list[j];
            _list[j] = _swap;
        }
    }

    /// <summary>
    /// Runs the action on each item from the last to the first, so it may remove the item.
    /// </summary>
    public static void ForEachReversed<T>(this List<T> _list, Action<T> _action)
    {
        for (int i = _list.Count - 1; i >= 0; i--)
        {
            if (i < _list.Count)
            {
                _action(_list[i]);
            }
        }
    }

    /// <summary>
    /// Puts items for which the test holds before the others.
    /// </summary>
    public static Comparison<T> FirstIf<T>(Func<T, bool> _test)
    {
        return (_a, _b) => _test(_a) == _test(_b) ? 0 : (_test(_a) ? comesBefore : comesAfter);
    }

    public static Comparison<T> LastIf<T>(Func<T, bool> _test)
    {
        return (_a, _b) => _test(_a) == _test(_b) ? 0 : (_test(_a) ? comesAfter : comesBefore);
    }

    public static Comparison<T> Ascending<T>(Func<T, float> _key) => (_a, _b) => _key(_a).CompareTo(_key(_b));

    public static Comparison<int> Ascending(Func<int, float> _key) => Ascending<int>(_key);

    public static Comparison<T> Descending<T>(Func<T, float> _key) => (_a, _b) => _key(_b).CompareTo(_key(_a));

    /// <summary>
    /// Stable sort: the first comparison decides, later ones break its ties, and items equal in
    /// all keep their order.
    /// </summary>
    public static void Prioritize<T>(this List<T> _list, params Comparison<T>[] _priorities)
    {
        T[] _items = _list.ToArray();
        int[] _order = Enumerable.Range(0, _items.Length).ToArray();
        Array.Sort(_order, (_a, _b) =>
        {
            foreach (Comparison<T> _priority in _priorities)
            {
                int _result = _priority(_items[_a], _items[_b]);
                if (_result != 0)
                {
                    return _result;
                }
            }
            return _a.CompareTo(_b);
        });
        _list.Clear();
        _list.AddRange(_order.Select(_index => _items[_index]));
    }

    /// <summary>
    /// Shuffles, then prioritizes, so items the priorities tie on come in random order.
    /// </summary>
    public static void ShuffleAndPrioritize<T>(this List<T> _list, params Comparison<T>[] _priorities)
    {
        _list.ShuffleList();
        _list.Prioritize(_priorities);
    }

    public static T GetClosestObjectInList<T>(IEnumerable<T> _list, GridPosition _position) where T : Component
    {
        return _list.Where(_item => _item != null)
            .OrderBy(_item => GroundDistance(_item.transform.position, _position.AsVector3())).FirstOrDefault();
    }

    /// <summary>
    /// Pairs the closest remaining A and B, again and again, until one list runs out.
    /// </summary>
    public static void LinkClosestPairs<A, B>(List<A> _as, List<B> _bs, Action<A, B> _link) where A : Component where B : Component
    {
        List<A> _freeAs = new List<A>(_as);
        List<B> _freeBs = new List<B>(_bs);
        while (_freeAs.Count > 0 && _freeBs.Count > 0)
        {
            var _pair = (from _a in _freeAs from _b in _freeBs select (_a, _b))
                .OrderBy(_p => Vector3.Distance(_p._a.transform.position, _p._b.transform.position)).First();
            _link(_pair._a, _pair._b);
            _freeAs.Remove(_pair._a);
            _freeBs.Remove(_pair._b);
        }
    }

    public static T[] FindObjectsOfType<T>()
    {
        return Object.FindObjectsOfType<MonoBehaviour>().OfType<T>().ToArray();
    }

    /// <summary>
    /// Every loaded asset of the type, or those whose name contains _filter.
    /// </summary>
    public static IEnumerable<T> FindAssets<T>(string _filter = null) where T : Object
    {
        return Resources.FindObjectsOfTypeAll<T>().Where(_asset => string.IsNullOrEmpty(_filter) || _asset.name.Contains(_filter));
    }

    public static IEnumerator WaitOneFrame(Action _action)
    {
        yield return null;
        _action();
    }

    #endregion

    #region Vectors and transforms

    /// <summary>
    /// Marks "no position"; AsGridPosition turns it into a null GridPosition.
    /// </summary>
    public static readonly Vector3 nullVector = new Vector3(-99999f, -99999f, -99999f);
    /// <summary>
    /// Height of shots above a tile's floor; low cover is below it, walls and doors reach it.
    /// </summary>
    public static readonly Vector3 bulletOffset = new Vector3(0f, 1f, 0f);
    /// <summary>
    /// Height below the top of low cover.
    /// </summary>
    public static readonly Vector3 lowCoverOffset = new Vector3(0f, 0.25f, 0f);
    public static readonly GridPosition x = new GridPosition(1, 0);
    public static readonly GridPosition z = new GridPosition(0, 1);
    public const float unitRadius = 0.3f;
    public const float gravity = 9.81f;
    /// <summary>
    /// Falling objects below this height are gone.
    /// </summary>
    public const float cullFloor = -20f;
    public const float maxDistanceInALevel = 1000f;
    /// <summary>
    /// Half the angle of an enemy's view cone, in degrees.
    /// </summary>
    public const float enemyVisionAngle = 60f;
    public const float enemySealedRoomVisionDistance = 4f;

    public static Vector3 Flatten(Vector3 _vector) => new Vector3(_vector.x, 0f, _vector.z);

    public static Vector3 RoundVector(this Vector3 _vector)
    {
        return new Vector3(Mathf.Round(_vector.x), Mathf.Round(_vector.y), Mathf.Round(_vector.z));
    }

    /// <summary>
    /// The nearest of the eight grid directions (components -1, 0 or 1); zero stays zero.
    /// </summary>
    public static Vector3 RoundToEightDirections(this Vector3 _vector)
    {
        if (Flatten(_vector).sqrMagnitude < 0.0001f)
        {
            return Vector3.zero;
        }
        float _angle = Mathf.Round(Mathf.Atan2(_vector.z, _vector.x) / (Mathf.PI / 4f)) * (Mathf.PI / 4f);
        return new Vector3(Mathf.Round(Mathf.Cos(_angle)), 0f, Mathf.Round(Mathf.Sin(_angle)));
    }

    /// <summary>
    /// The cardinal directions nearest the vector: one, or two when it is exactly diagonal.
    /// </summary>
    public static List<GridPosition> RoundToFourDirections(GridPosition _vector)
    {
        int _best = cardinalDirections.Max(_dir => _dir.x * _vector.x + _dir.z * _vector.z);
        return cardinalDirections.Where(_dir => _dir.x * _vector.x + _dir.z * _vector.z == _best).ToList();
    }

    public static Vector3 YAngleToVector3(float _angle) => Quaternion.Euler(0f, _angle, 0f) * Vector3.forward;

    /// <summary>
    /// Angle in degrees between two directions seen from above.
    /// </summary>
    public static float GroundAngle(Vector3 _a, Vector3 _b) => Vector3.Angle(Flatten(_a), Flatten(_b));

    public static float GroundAngle(GridPosition _a, GridPosition _b) => GroundAngle(_a.AsVector3(), _b.AsVector3());

    public static bool SameAngle(float _a, float _b) => Mathf.Abs(Mathf.DeltaAngle(_a, _b)) < 1f;

    public static bool YRotationIs(this Transform _transform, float _angle) => SameAngle(_transform.eulerAngles.y, _angle);

    public static bool SameYRotation(this Component _a, Component _b) => SameAngle(_a.transform.eulerAngles.y, _b.transform.eulerAngles.y);

    public static bool SameGridPosition(Vector3 _a, Vector3 _b) => _a.AsGridPosition() == _b.AsGridPosition();

    public static void CopyTransformFromAndTo(this Transform _from, Transform _to, bool _includeScale = false)
    {
        _to.position = _from.position;
        _to.rotation = _from.rotation;
        if (_includeScale)
        {
            _to.localScale = _from.lossyScale;
        }
    }

    public static void DestroyChildren(this Transform _transform)
    {
        foreach (Transform _child in _transform.Cast<Transform>().ToList())
        {
            Object.Destroy(_child.gameObject);
        }
    }

    /// <summary>
    /// True for a prefab asset, which belongs to no scene.
    /// </summary>
    public static bool GameObjectIsPrefabReference(GameObject _object) => !_object.scene.IsValid();

    public static void HighlightObject(GameObject _object, Material _highlightMaterial, bool _highlight)
    {
        HighlightBehaviour _behaviour = _object.GetComponent<HighlightBehaviour>();
        if (_behaviour == null)
        {
            _behaviour = _object.AddComponent<HighlightBehaviour>();
        }
        if (_highlight)
        {
            _behaviour.Highlight(_highlightMaterial);
        }
        else
        {
            _behaviour.ClearHighlight();
        }
    }

    /// <summary>
    /// Turns the object to face the nearest door, along the grid.
    /// </summary>
    public static void LookAtNearestDoor(Component _component)
    {
        Vector3 _position = _component.transform.position;
        IDoor _door = Lists.OpenableDoors.OrderBy(_d => GroundDistance(_position, _d.gridPosition.AsVector3())).FirstOrDefault();
        if (_door != null)
        {
            Vector3 _direction = RoundToEightDirections(_door.gridPosition.AsVector3() - _position);
            if (_direction != Vector3.zero)
            {
                _component.transform.rotation = Quaternion.LookRotation(_direction);
            }
        }
    }

    #endregion

    #region Pooling

    /// <summary>
    /// A pooled copy when the prefab is poolable, otherwise a new instance.
    /// </summary>
    public static GameObject InstantiateOrPool(this GameObject _prefab, Transform _parent = null)
    {
        GameObject _instance = InstantiateOrPool(_prefab, _prefab.transform.position, _prefab.transform.rotation);
        if (_parent != null)
        {
            _instance.transform.SetParent(_parent, false);
        }
        return _instance;
    }

    public static GameObject InstantiateOrPool(this GameObject _prefab, Vector3 _position, Quaternion _rotation)
    {
        PoolableObject _poolable = _prefab.GetComponent<PoolableObject>();
        if (_poolable == null || Managers.Pool == null)
        {
            return Object.Instantiate(_prefab, _position, _rotation);
        }
        PoolableObject _pooled = Managers.Pool.GetPooledObject(_poolable);
        _pooled.gameObject.transform.SetPositionAndRotation(_position, _rotation);
        _pooled.EnableObject();
        return _pooled.gameObject;
    }

    /// <summary>
    /// Gives a pooled object back to its pool; anything else is destroyed.
    /// </summary>
    public static void PoolIfPossible(this GameObject _object)
    {
        if (_object == null)
        {
            return;
        }
        PoolableObject _poolable = _object.GetComponent<PoolableObject>();
        if (_poolable != null && _poolable.createdFrom != null && Managers.Pool != null)
        {
            Managers.Pool.ReturnPooledObject(_poolable);
        }
        else
        {
            Object.Destroy(_object);
        }
    }

    public static void PoolIfPossible(this PoolableObject _poolable)
    {
        if (_poolable is Object _object && _object != null)
        {
            _poolable.gameObject.PoolIfPossible();
        }
    }

    #endregion

    #region Cursor and UI

    /// <summary>
    /// The point on the floor plane under the cursor.
    /// </summary>
    public static Vector3 GetCursorPosition()
    {
        Ray _ray = Managers.Camera.camera.ScreenPointToRay(Managers.Input.CursorPosition);
        Plane _floor = new Plane(Vector3.up, Vector3.zero);
        return _floor.Raycast(_ray, out float _distance) ? _ray.GetPoint(_distance) : nullVector;
    }

    /// <summary>
    /// The nearest object under the cursor that has a T on itself or a parent.
    /// </summary>
    public static T GetObjectUnderCursor<T>() where T : class
    {
        Ray _ray = Managers.Camera.camera.ScreenPointToRay(Managers.Input.CursorPosition);
        return Physics.RaycastAll(_ray.origin, _ray.direction, maxDistanceInALevel)
            .OrderBy(_hit => _hit.distance)
            .Select(_hit => _hit.collider.GetComponentInParent<T>())
            .FirstOrDefault(_found => _found != null && !(_found is Object _object && _object == null));
    }

    public static bool MouseWithinRecTra(RectTransform _rectTransform)
    {
        return _rectTransform != null && _rectTransform.gameObject.activeInHierarchy && _rectTransform.CenteredContains(Managers.Input.CursorPosition);
    }

    public static bool MouseWithinRecTra(IEnumerable<RectTransform> _rectTransforms) => _rectTransforms.Any(MouseWithinRecTra);

    /// <summary>
    /// Screen distance from the point to the rect's edge; zero inside.
    /// </summary>
    public static float DistanceFromRectTransform(RectTransform _rectTransform, Vector3 _point)
    {
        Rect _rect = _rectTransform.WorldRect();
        float _dx = Mathf.Max(_rect.xMin - _point.x, 0f, _point.x - _rect.xMax);
        float _dy = Mathf.Max(_rect.yMin - _point.y, 0f, _point.y - _rect.yMax);
        return Mathf.Sqrt(_dx * _dx + _dy * _dy);
    }

    /// <summary>
    /// A labelled number field for the level editor's IMGUI; true when the value changed.
    /// </summary>
    public static bool IntField(string _label, ref int _value, int _widthInCharacters)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(_label);
        string _text = GUILayout.TextField(_value.ToString(), GUILayout.Width(_widthInCharacters * 10));
        GUILayout.EndHorizontal();
        if (int.TryParse(_text, out int _newValue) && _newValue != _value)
        {
            _value = _newValue;
            return true;
        }
        return false;
    }

    #endregion

    #region Game rules

    /// <summary>
    /// A level with nobody hostile to the wizards left standing and no reinforcements to come.
    /// </summary>
    public static bool LevelIsSafe()
    {
        return !Lists.LivingPeopleHostileToAllegiance(Allegiance.Wizards).Any()
            && Lists.EnemyDoors.All(_door => _door.ExpectedRemainingEnemies() == 0);
    }

    public static bool CanTakeFireDamage(Person _person) => !_person.conditions.HasCondition("Inorganic");

    /// <summary>
    /// Gives the last wizard to act 1 mana when the wizards' own actions caused the reason.
    /// </summary>
    public static void GrantManaIfWizardActedLast(string _reason)
    {
        Wizard _wizard = Managers.Turn.lastWizardToAct;
        bool _wizardsActing = Managers.Turn.state == TurnManager.States.wizardTurn || Managers.Turn.state == TurnManager.States.reactiveActions;
        if (_wizardsActing && _wizard != null && _wizard.Alive())
        {
            _wizard.AddMana(1, _reason);
        }
    }

    #endregion
}
