/*
 * Holds a camera pose (rotation, position, field of view and a look-position flag) and stores it
 * as four prefixed keys in a DataBlock. Load first asks HasData whether the three required keys
 * exist and returns null if any is missing; the look flag is optional and defaults to true. Lerp
 * blends two poses into a new one.
 */
using UnityEngine;
using Wizards.SaveSystem;

public struct LevelCameraPosition : ISaveableComponent
{
    public Quaternion rotation;
    public Vector3 position;
    public bool isLookPosition;
    public float fieldOfView;

    public LevelCameraPosition(Quaternion _rotation, Vector3 _position, float _fieldOfView, bool _isLookPosition = true)
    {
        rotation = _rotation;
        position = _position;
        fieldOfView = _fieldOfView;
        isLookPosition = _isLookPosition;
    }

    /// <summary>
    /// Returns null instead of reading when a required key is missing, so callers must handle the
    /// nullable result.
    /// </summary>
    public static LevelCameraPosition? Load(DataBlock _data, string _prefix = "level")
    {
        if (HasData(_data, _prefix))
        {
            LevelCameraPosition lcp = new LevelCameraPosition();
            lcp.LoadData(_data, _prefix);
            return lcp;
        }
        return null;
    }

    public static bool HasData(DataBlock _data, string _prefix)
    {
        // Only three keys are required; CameraPositionIsLook may be absent, and LoadData then
        // falls back to true.
        return _data.ContainsKey(_prefix + "CameraRotation") &&
            _data.ContainsKey(_prefix + "CameraPosition") &&
            _data.ContainsKey(_prefix + "CameraFieldOfView");
    }

    public static LevelCameraPosition Lerp(LevelCameraPosition a, LevelCameraPosition b, float t)
    {
        // Rotation uses Slerp while position and FOV interpolate linearly, e.g. t = 0.5 between
        // FOV 40 and 60 gives 50; isLookPosition is not blended and takes the constructor default,
        // true.
        return new LevelCameraPosition(Quaternion.Slerp(a.rotation, b.rotation, t),
           Vector3.Lerp(a.position, b.position, t),
           Mathf.Lerp(a.fieldOfView, b.fieldOfView, t));
    }

    public override string ToString()
    {
        return string.Format("[Pos: {0} isLook: {1} Rot:{2} FOV: {3}]", position, isLookPosition, rotation.eulerAngles, fieldOfView);
    }

    public void SaveData(IDataBlockRecorder _writer)
    {
        // The parameterless overloads use the "level" prefix, the same default Load uses, giving
        // keys such as levelCameraRotation.
        SaveData(_writer, "level");
    }
    public void SaveData(IDataBlockRecorder _writer, string _prefix)
    {
        _writer.WriteData(_prefix + "CameraRotation", rotation);
        _writer.WriteData(_prefix + "CameraPosition", position);
        _writer.WriteData(_prefix + "CameraFieldOfView", fieldOfView);
        _writer.WriteData(_prefix + "CameraPositionIsLook", isLookPosition);
    }

    public void LoadData(DataBlock _data)
    {
        LoadData(_data, "level");
    }

    public void LoadData(DataBlock _data, string _prefix)
    {
        // Required keys are indexed directly, so call HasData first, as Load does.
        rotation = _data[_prefix + "CameraRotation"].valueAsQuaternion;
        position = _data[_prefix + "CameraPosition"].valueAsVector3;
        fieldOfView = _data[_prefix + "CameraFieldOfView"].valueAsFloat;
        isLookPosition = _data.GetBoolValueOrDefault(_prefix + "CameraPositionIsLook", true);
    }

    public void FinishLoadingData() { }
}
