using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Wizards.LevelBuilding;
using Wizards.People;
using Object = UnityEngine.Object;

/// <summary>
/// Small helpers on collections, numbers and Unity types. The helpers also reached as Dev.X live
/// in Dev.
/// </summary>
public static class ExtensionMethods
{
    public static GridPosition NullGridPosition => GridPosition.NullGridPosition;

    #region Collections

    /// <summary>
    /// Drops nulls, including destroyed Unity objects.
    /// </summary>
    public static IEnumerable<T> ExcludeNull<T>(this IEnumerable<T> _items) where T : class
    {
        return _items.Where(_item => _item != null && !(_item is Object _object && _object == null));
    }

    public static void ForEach<T>(this IEnumerable<T> _items, Action<T> _action)
    {
        foreach (T _item in _items)
        {
            _action(_item);
        }
    }

    /// <summary>
    /// A sequence holding just this item.
    /// </summary>
    public static IEnumerable<T> AsEnumerable<T>(this T _item)
    {
        yield return _item;
    }

    /// <summary>
    /// The items other than _item.
    /// </summary>
    public static IEnumerable<T> Except<T>(this IEnumerable<T> _items, T _item)
    {
        return _items.Where(_other => !EqualityComparer<T>.Default.Equals(_other, _item));
    }

    public static IEnumerable<T> Sort<T>(this IEnumerable<T> _items) => _items.OrderBy(_item => _item);

    public static T LastItem<T>(this IList<T> _list)
    {
        return _list.Count > 0 ? _list[_list.Count - 1] : default;
    }

    public static bool HasIndex<T>(this IList<T> _list, int _index)
    {
        return _list != null && _index >= 0 && _index < _list.Count;
    }

    /// <summary>
    /// True when both hold the same items, whatever the order and repeats.
    /// </summary>
    public static bool HashSetEquals<T>(this IEnumerable<T> _items, IEnumerable<T> _others)
    {
        return new HashSet<T>(_items).SetEquals(_others);
    }

    public static void SortBy<T, K>(this List<T> _list, Func<T, K> _key) where K : IComparable<K>
    {
        _list.Sort((_a, _b) => Comparer<K>.Default.Compare(_key(_a), _key(_b)));
    }

    public static IEnumerable<T> SortDescending<T>(this IEnumerable<T> _items)
    {
        return _items.OrderByDescending(_item => _item);
    }

    /// <summary>
    /// The item with the smallest key; the first such item on a tie, default when empty.
    /// </summary>
    public static T MinElement<T>(this IEnumerable<T> _items, Func<T, float> _key)
    {
        T _best = default;
        float _bestKey = float.MaxValue;
        foreach (T _item in _items)
        {
            float _itemKey = _key(_item);
            if (_itemKey < _bestKey)
            {
                _best = _item;
                _bestKey = _itemKey;
            }
        }
        return _best;
    }

    /// <summary>
    /// Each distinct item with how often it occurs, in order of first appearance.
    /// </summary>
    public static List<Tuple<T, int>> GetCounts<T>(this IEnumerable<T> _items)
    {
        return _items.GroupBy(_item => _item).Select(_group => Tuple.Create(_group.Key, _group.Count())).ToList();
    }

    public static T GetRandomElementFromEnumerable<T>(this IEnumerable<T> _items)
    {
        return Dev.GetRandomElementFromList(_items.ToList());
    }

    /// <summary>
    /// Destroys each object (a component's whole game object) and empties the list.
    /// </summary>
    public static void DestroyAll<T>(this List<T> _list) where T : Object
    {
        foreach (T _item in _list)
        {
            if (_item != null)
            {
                Object.Destroy(_item is Component _component ? _component.gameObject : (Object)_item);
            }
        }
        _list.Clear();
    }

    public static bool AllObjectivesComplete(this List<LevelObjective> _objectives)
    {
        return _objectives.All(_objective => _objective.IsObjectiveComplete());
    }

    public static bool AllObjectivesCompleteExcept(this List<LevelObjective> _objectives, LevelObjective _except)
    {
        return _objectives.Where(_objective => _objective != _except).All(_objective => _objective.IsObjectiveComplete());
    }

    /// <summary>
    /// Runs a coroutine to its end at once, running nested coroutines it yields.
    /// </summary>
    public static void RunAll(this IEnumerator _routine)
    {
        while (_routine.MoveNext())
        {
            if (_routine.Current is IEnumerator _nested)
            {
                _nested.RunAll();
            }
        }
    }

    #endregion

    #region Values

    public static int ValueOrZero(this int? _value) => _value ?? 0;

    public static bool HasTrueValue(this bool? _value) => _value == true;

    /// <summary>
    /// True on the one frame in which a timer counting up in seconds passes _time.
    /// </summary>
    public static bool TimerJustPassed(this float _timer, float _time)
    {
        return _timer >= _time && _timer - Time.deltaTime < _time;
    }

    /// <summary>
    /// The enum's next value in declaration order, wrapping round to the first.
    /// </summary>
    public static T Next<T>(this T _value) where T : struct, Enum
    {
        T[] _values = (T[])Enum.GetValues(typeof(T));
        return _values[(Array.IndexOf(_values, _value) + 1) % _values.Length];
    }

    public static GridPosition Swapped(this GridPosition _position) => new GridPosition(_position.z, _position.x);

    /// <summary>
    /// Compares sides by their order in Allegiance, as CompareTo does.
    /// </summary>
    public static int IsBefore(this Allegiance _allegiance, Allegiance _other) => ((int)_allegiance).CompareTo((int)_other);

    public static Vector3 WithChangedX(this Vector3 _vector, float _x) => new Vector3(_x, _vector.y, _vector.z);

    public static Vector3 WithChangedY(this Vector3 _vector, float _y) => new Vector3(_vector.x, _y, _vector.z);

    public static Color WithChangedAlpha(this Color _color, float _alpha) => new Color(_color.r, _color.g, _color.b, _alpha);

    public static Vector2 Clamp(this Vector2 _vector, Vector2 _min, Vector2 _max)
    {
        return new Vector2(Mathf.Clamp(_vector.x, _min.x, _max.x), Mathf.Clamp(_vector.y, _min.y, _max.y));
    }

    public static string HumanReadable(this FullScreenMode _mode)
    {
        switch (_mode)
        {
            case FullScreenMode.ExclusiveFullScreen: return "Fullscreen";
            case FullScreenMode.FullScreenWindow: return "Borderless Window";
            case FullScreenMode.MaximizedWindow: return "Maximized Window";
            default: return "Windowed";
        }
    }

    /// <summary>
    /// The next mode the options offer: fullscreen, borderless window, windowed, and round again.
    /// </summary>
    public static FullScreenMode NextMode(this FullScreenMode _mode)
    {
        switch (_mode)
        {
            case FullScreenMode.ExclusiveFullScreen: return FullScreenMode.FullScreenWindow;
            case FullScreenMode.FullScreenWindow: return FullScreenMode.Windowed;
            default: return FullScreenMode.ExclusiveFullScreen;
        }
    }

    /// <summary>
    /// True when the rotation's Y angle is _angle, to within a degree.
    /// </summary>
    public static bool OrientationIsAngle(this Quaternion _rotation, float _angle)
    {
        return Mathf.Abs(Mathf.DeltaAngle(_rotation.eulerAngles.y, _angle)) < 1f;
    }

    #endregion

    #region Transforms and objects

    public static void SetX(this Transform _transform, float _x) => _transform.position = _transform.position.WithChangedX(_x);

    public static void SetY(this Transform _transform, float _y) => _transform.position = _transform.position.WithChangedY(_y);

    public static void MoveX(this Transform _transform, float _distance) => _transform.position += new Vector3(_distance, 0, 0);

    public static void MoveY(this Transform _transform, float _distance) => _transform.position += new Vector3(0, _distance, 0);

    public static RectTransform AsRectTransform(this Transform _transform) => _transform as RectTransform;

    /// <summary>
    /// Takes the world position and rotation and the local scale of the data.
    /// </summary>
    public static void ApplyData(this Transform _transform, TransformData _data)
    {
        _transform.SetPositionAndRotation(_data.position, _data.rotation);
        _transform.localScale = _data.localScale;
    }

    public static void CopyTransformFrom(this GameObject _gameObject, Transform _from) => _from.CopyTransformFromAndTo(_gameObject.transform);

    /// <summary>
    /// Where the object shows on screen: a UI element's own position, a world object's through the
    /// camera.
    /// </summary>
    public static Vector3 GetUIPosition(this GameObject _gameObject)
    {
        if (_gameObject.transform is RectTransform _rectTransform)
        {
            return _rectTransform.position;
        }
        return Managers.Camera.camera.WorldToScreenPoint(_gameObject.transform.position);
    }

    /// <summary>
    /// Every descendant (not the transform itself) with the name.
    /// </summary>
    public static List<Transform> FindChildrenWithName(this Transform _transform, string _name, bool _includeInactive = false)
    {
        return _transform.GetComponentsInChildren<Transform>(_includeInactive)
            .Where(_child => _child != _transform && _child.name == _name).ToList();
    }

    /// <summary>
    /// Every descendant with the tag, active or not.
    /// </summary>
    public static GameObject[] GetChildrenWithTag(this GameObject _gameObject, string _tag)
    {
        return _gameObject.GetComponentsInChildren<Transform>(true)
            .Where(_child => _child.gameObject != _gameObject && _child.CompareTag(_tag))
            .Select(_child => _child.gameObject).ToArray();
    }

    public static GameObject[] GetChildrenWithTag(this Component _component, string _tag) => _component.gameObject.GetChildrenWithTag(_tag);

    /// <summary>
    /// Sets the active state only when it differs.
    /// </summary>
    public static void ChangeActive(this GameObject _gameObject, bool _active)
    {
        if (_gameObject.activeSelf != _active)
        {
            _gameObject.SetActive(_active);
        }
    }

    public static void SetAlpha(this Graphic _graphic, float _alpha) => _graphic.color = _graphic.color.WithChangedAlpha(_alpha);

    #endregion

    #region RectTransforms

    /// <summary>
    /// Size on screen: the rect's size times its world scale.
    /// </summary>
    public static float RealWidth(this RectTransform _rectTransform) => _rectTransform.rect.width * _rectTransform.lossyScale.x;

    public static float RealHeight(this RectTransform _rectTransform) => _rectTransform.rect.height * _rectTransform.lossyScale.y;

    /// <summary>
    /// Size in the canvas's screen units: the rect's size, its own scale and the canvas scale factor.
    /// </summary>
    public static float CanvasWidth(this RectTransform _rectTransform, Canvas _canvas) => _rectTransform.rect.width * _rectTransform.localScale.x * _canvas.scaleFactor;

    public static float CanvasHeight(this RectTransform _rectTransform, Canvas _canvas) => _rectTransform.rect.height * _rectTransform.localScale.y * _canvas.scaleFactor;

    public static float GetWidth(this Canvas _canvas) => ((RectTransform)_canvas.transform).rect.width;

    /// <summary>
    /// Insets from the parent's left and right edges.
    /// </summary>
    public static void SetLeft(this RectTransform _rectTransform, float _left) => _rectTransform.offsetMin = new Vector2(_left, _rectTransform.offsetMin.y);

    public static void SetRight(this RectTransform _rectTransform, float _right) => _rectTransform.offsetMax = new Vector2(-_right, _rectTransform.offsetMax.y);

    /// <summary>
    /// A screen point in the rect's local units.
    /// </summary>
    public static Vector3 GetRelativePosition(this RectTransform _rectTransform, Vector3 _screenPoint) => _rectTransform.InverseTransformPoint(_screenPoint);

    /// <summary>
    /// Offset of a screen point from the rect's centre in rect sizes: the edges are at -0.5 and 0.5.
    /// </summary>
    public static Vector3 GetFractionalPosition(this RectTransform _rectTransform, Vector3 _screenPoint)
    {
        Vector3 _local = _rectTransform.InverseTransformPoint(_screenPoint);
        Rect _rect = _rectTransform.rect;
        return new Vector3((_local.x - _rect.center.x) / _rect.width, (_local.y - _rect.center.y) / _rect.height, 0);
    }

    /// <summary>
    /// True when the point lies inside the rect, measured around its centre.
    /// </summary>
    public static bool CenteredContains(this RectTransform _rectTransform, Vector3 _screenPoint)
    {
        Vector3 _fraction = _rectTransform.GetFractionalPosition(_screenPoint);
        return Mathf.Abs(_fraction.x) <= 0.5f && Mathf.Abs(_fraction.y) <= 0.5f;
    }

    /// <summary>
    /// The rect's corners in world space.
    /// </summary>
    public static Rect WorldRect(this RectTransform _rectTransform)
    {
        Vector3[] _corners = new Vector3[4];
        _rectTransform.GetWorldCorners(_corners);
        return Rect.MinMaxRect(_corners[0].x, _corners[0].y, _corners[2].x, _corners[2].y);
    }

    /// <summary>
    /// The smallest rect around all of them.
    /// </summary>
    public static Rect WorldRect(this IEnumerable<RectTransform> _rectTransforms)
    {
        List<Rect> _rects = _rectTransforms.Select(_rectTransform => _rectTransform.WorldRect()).ToList();
        return Rect.MinMaxRect(_rects.Min(_r => _r.xMin), _rects.Min(_r => _r.yMin), _rects.Max(_r => _r.xMax), _rects.Max(_r => _r.yMax));
    }

    public static bool Contains(this RectTransform _rectTransform, Vector3 _screenPoint) => _rectTransform.WorldRect().Contains(_screenPoint);

    public static float GetScreenTop(this RectTransform _rectTransform) => _rectTransform.WorldRect().yMax;

    /// <summary>
    /// Position in canvas units, unscaled by the canvas scale factor.
    /// </summary>
    public static Vector3 GetScaledPosition(this RectTransform _rectTransform, Canvas _canvas) => _rectTransform.position / _canvas.scaleFactor;

    public static void SetScaledX(this RectTransform _rectTransform, float _x, Canvas _canvas) => _rectTransform.SetX(_x * _canvas.scaleFactor);

    #endregion
}
