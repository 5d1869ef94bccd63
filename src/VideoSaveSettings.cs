/*
 * Saves and restores display settings (resolution, fullscreen mode, vsync, frame cap and quality
 * level) through the save system as local options. On load, a missing key falls back to the
 * current or a default value, and a setting is applied only when it differs from the live one.
 */
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;
 
public class VideoSaveSettings : SaveOptionsBehaviour, ISaveableComponent
{
    /// <summary>
    /// The allowed frame caps; -1 is the targetFrameRate value for no explicit cap.
    /// </summary>
    public static readonly int[] frameLimitOptions = new int[] {
        -1, 30, 60, 90, 120
    };
 
    int defaultQuality;
 
    public override bool LocalOptions { get { return true; } }
    public override string SaveName { get { return "Video Settings"; } }
 
    protected override void Awake()
    {
        base.Awake();
 
        // The default is the last entry in the quality list.
        defaultQuality = QualitySettings.names.Length - 1;
    }
 
    public void SaveData(IDataBlockRecorder _writer)
    {
        // Resolution is not saved in the editor, so a load there falls back to the current screen
        // values.
        if(!Application.isEditor)
        {
            _writer.WriteData("width",  Screen.width);
            _writer.WriteData("height", Screen.height);
            _writer.WriteData("fullscreen", Screen.fullScreenMode);
        }
 
        _writer.WriteData("vsync", QualitySettings.vSyncCount);
        _writer.WriteData("frameLimit", Application.targetFrameRate);
 
        _writer.WriteData("quality", QualitySettings.GetQualityLevel());
    }
 
    public void LoadData(DataBlock _data)
    {
        int width = _data.GetIntValueOrDefault("width", Screen.width);
        int height = _data.GetIntValueOrDefault("height", Screen.height);
        FullScreenMode fullscreen = _data.GetEnumValueOrDefault("fullscreen", Screen.fullScreenMode);
        UpdateResolutionIfNeeded(width, height, fullscreen);
 
        int quality = _data.GetIntValueOrDefault("quality", defaultQuality);
        if(quality != QualitySettings.GetQualityLevel())
        {
            Dev.Log("SaveSystem", "Updating Quality level:", quality);
            QualitySettings.SetQualityLevel(quality, true);
        }
 
        // When vsync is missing, it defaults to 1, which means one sync per frame.
        int vsync = _data.GetIntValueOrDefault("vsync", 1);
        if(vsync != QualitySettings.vSyncCount)
        {
            QualitySettings.vSyncCount = vsync;
        }
 
        int frameLimit = _data.GetIntValueOrDefault("frameLimit", -1);
        // A saved cap that is not in frameLimitOptions, such as 75, is replaced by -1.
        if(!frameLimitOptions.Contains(frameLimit))
        {
            frameLimit = -1;
        }
        if(frameLimit != Application.targetFrameRate)
        {
            Application.targetFrameRate = frameLimit;
        }
    }
 
    private void UpdateResolutionIfNeeded(int _width, int _height, FullScreenMode _fullscreen)
    {
        // In the editor, the resolution is never changed.
        if(!Application.isEditor)
        {
            if(_width != Screen.width ||
               _height != Screen.height ||
               _fullscreen!= Screen.fullScreenMode)
            {
                Dev.Log("SaveSystem", "Updating resolution:", _width, "x", _height,
                        "fullscreen:", _fullscreen);
 
                Screen.SetResolution(_width, _height, _fullscreen);
            }
        }
    }
 
    public void FinishLoadingData () {}
}
