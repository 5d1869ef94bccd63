// Stand-in for UnityEngine platform classes (Unity engine): Screen, Resolution, QualitySettings, SystemInfo, Cursor,
// ScreenCapture, Gizmos. Screen and quality values are kept (the host may set Screen's size); SystemInfo reads the machine.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        /// <summary>The window size; the host may set it (default 1920x1080).</summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>The display's modes, the last being the display's own; the host may set them.</summary>
        public static Resolution[] resolutions { get; set; } = new[] { (1280, 720), (1600, 900), (1920, 1080) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
        public static Resolution currentResolution => fullScreenMode == FullScreenMode.Windowed && resolutions.Length > 0 ? resolutions[resolutions.Length - 1] : new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// Width, height and mode change at once, so a read straight after the call sees the new
        /// values; Unity applies a resolution switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }

    public static class QualitySettings
    {
        static int level = -1;
        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => level < 0 ? names.Length - 1 : level;
        /// <summary>
        /// applyExpensiveChanges is ignored; only the stored index changes, clamped to the range of
        /// names.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    /// <summary>Values read from this machine; there is no graphics device (Unity's "Null" device).</summary>
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static OperatingSystemFamily operatingSystemFamily =>
            OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
        public static string processorType
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                if (id == null && File.Exists("/proc/cpuinfo"))
                    id = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim();
                return id ?? RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 16384;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        /// <summary>
        /// The hotspot and mode are ignored; only the texture is kept.
        /// </summary>
        public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode mode) { texture = tex; }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a PNG of the screen: nothing is drawn, so a black image of Screen's size.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // The file is written before this method returns; Unity saves the screenshot only
            // after the current frame has finished rendering.
            var tex = CaptureScreenshotAsTexture(superSize);
            File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(Environment.CurrentDirectory, filename), tex.EncodeToPNG());
        }
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            var tex = new Texture2D(Screen.width * Math.Max(superSize, 1), Screen.height * Math.Max(superSize, 1), TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            return tex;
        }
    }

    /// <summary>Editor gizmos: the settings are kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Metal = 16, Vulkan = 21 }
}
