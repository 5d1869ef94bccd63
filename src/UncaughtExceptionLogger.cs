/*
 * Appends every uncaught exception to crash.log in the persistent data folder and, outside the
 * editor, sends a throttled analytics event. At startup, a log larger than maxSize is moved to
 * crash-prev.log, overwriting the previous copy.
 */
using System.IO;
using System;
using UnityEngine;
using Wizards.SaveSystem;
 
public class UncaughtExceptionLogger : MonoBehaviour
{
    /// <summary>
    /// 102,400 bytes; the size is checked only in Awake, so the log can grow past it during a
    /// session.
    /// </summary>
    private const int maxSize = 1024*100;
 
    readonly float analyticsDelay = 5*60; // 5 minutes
    private string errorFile;
    private string oldErrorFile;
 
    /// <summary>
    /// Starting at -1 lets the first exception be reported at once; after that, at most one event
    /// is sent per analyticsDelay (300 s).
    /// </summary>
    private float analyticsTimer = -1;
 
    void Awake ()
    {
        Application.logMessageReceived += HandleException;
        errorFile = Application.persistentDataPath + "/crash.log";
        oldErrorFile = Application.persistentDataPath + "/crash-prev.log";
        if (File.Exists(errorFile) && FileTools.FileSize(errorFile) > maxSize)
        {
            FileTools.MoveOverwrite(errorFile, oldErrorFile);
        }
 
        analyticsTimer = -1;
    }
 
    private void HandleException(string logString, string stackTrace, LogType type)
    {
        if (type != LogType.Exception) return;
 
        if (!Application.isEditor && Time.realtimeSinceStartup >= analyticsTimer)
        {
            analyticsTimer = Time.realtimeSinceStartup + analyticsDelay;
            try
            {
                // Analytics failures are caught so that the exception is still written to the file
                // below.
                Managers.Analytics.ExceptionEvent(GetExceptionName(logString), GetLocation(stackTrace));
            }
            catch (Exception)
            {
                Dev.LogError("Analytics", "Failed to send event for Uncaught Exception:", logString);
            }
        }
 
        string[] lines = {
            "----------",
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss (zzz)"),
            "",
            logString,
            "",
            stackTrace
        };
        File.AppendAllLines(errorFile, lines);
    }
 
    string GetExceptionName(string _line)
    {
        // Keeps the text before the first colon, so "NullReferenceException: Object reference not
        // set" gives "NullReferenceException"; with no colon, or a colon at index 0, the whole
        // line is returned.
        int exceptionTypeIndex = _line.IndexOf(':');
        if(exceptionTypeIndex > 0)
        {
            return _line.Substring(0, exceptionTypeIndex);
        }
        return _line;
    }
 
    string GetLocation(string _stackTrace)
    {
        // Returns the trace up to its second space, or up to its first if there is only one; for
        // example, "A.B () (at x.cs:5)" gives "A.B ()". No space at all, or a leading space, gives
        // "".
        int locationBeginIndex = _stackTrace.IndexOf(' ');
        if(locationBeginIndex > 0)
        {
            int locationEndIndex = _stackTrace.IndexOf(' ', locationBeginIndex + 1);
            if(locationEndIndex > 0)
            {
                return _stackTrace.Substring(0, locationEndIndex);
            }
            else
            {
                return _stackTrace.Substring(0, locationBeginIndex);
            }
        }
        return "";
    }
}
