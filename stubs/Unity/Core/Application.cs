// Stand-in for UnityEngine.Application, Debug, StackTraceUtility and the inspector attributes (Unity engine):
// paths are set by the host, Quit ends the frame loop, logs go to the console and to logMessageReceived.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string streamingAssetsPath { get; private set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        static string persistent = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
        /// <summary>
        /// The folder is created on every read. It sits under the system temp folder and is shared
        /// by every program using this stub until SetPaths moves it, whereas Unity gives each
        /// application a folder of its own.
        /// </summary>
        public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } }
        public static bool isEditor => false;
        /// <summary>The build's version (Player Settings); the host sets it.</summary>
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "stand-in";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Host: points streamingAssetsPath and persistentDataPath at the given folders.</summary>
        public static void SetPaths(string streaming, string persistent)
        {
            streamingAssetsPath = streaming;
            Application.persistent = persistent;
        }

        /// <summary>
        /// The body is empty: Unity hands the URL to the system's default handler, but here nothing
        /// is opened.
        /// </summary>
        public static void OpenURL(string url) { }

        public static void Quit(int exitCode)
        {
            Host.ExitCode = exitCode;
            Quit();
        }

        public static void Quit()
        {
            if (Host.QuitRequested) return;
            Host.QuitRequested = true;
            Host.quitPending = true;
            if (!Host.inFrame) Host.SendQuit();
        }

        internal static void Log(LogType type, string message, string stackTrace)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? message : type + ": " + message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }

    public static class Debug
    {
        static string Trace() => new System.Diagnostics.StackTrace(2, true).ToString();
        /// <summary>
        /// Plain logs pass an empty stack trace to logMessageReceived; only warnings, errors and
        /// exceptions carry one here, while Unity by default includes one for plain logs too.
        /// </summary>
        public static void Log(object message) => Application.Log(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message?.ToString() ?? "Null", Trace());
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Application.Log(LogType.Error, message?.ToString() ?? "Null", Trace());
        /// <summary>
        /// The context object is dropped; in Unity it links the message to that object in the
        /// editor's console.
        /// </summary>
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args), context);
        public static void LogException(Exception exception) => Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        /// <summary>Pauses the editor; a player has none, so nothing happens.</summary>
        public static void Break() { }
    }

    public static class RemoteSettings
    {
        /// <summary>Asks the remote-settings service for fresh values; the stand-in has no network, so nothing changes.</summary>
        public static void ForceUpdate() { }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() : this(8f) { } public SpaceAttribute(float height) { this.height = height; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public readonly int minLines, maxLines;
        public TextAreaAttribute() : this(3, 3) { }
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : PropertyAttribute
    {
        public readonly bool showAlpha, hdr;
        public ColorUsageAttribute(bool showAlpha, bool hdr) { this.showAlpha = showAlpha; this.hdr = hdr; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}
