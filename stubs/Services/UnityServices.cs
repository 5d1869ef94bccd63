// Stand-in for Unity Gaming Services Core and Analytics (Unity.Services.Core, Unity.Services.Analytics): nothing is
// sent. InitializeAsync completes at once; AnalyticsService.Instance records each custom event with its parameters,
// only while data collection is started, in memory (RecordedEvents) and appended as a JSON line to
// Application.persistentDataPath/analytics-events.jsonl. Calls before initialization throw ServicesInitializationException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string _message) : base(_message) { }
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; } = ServicesInitializationState.Uninitialized;
        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    using Unity.Services.Core;

    public class AnalyticsService
    {
        public class RecordedEvent
        {
            public string name { get; set; }
            public Dictionary<string, object> parameters { get; set; }
            public DateTime time { get; set; }
        }

        public static AnalyticsService Instance { get; } = new AnalyticsService();
        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
        public bool collecting { get; private set; }
        public string PrivacyUrl => "https://unity.com/legal/game-player-and-app-user-privacy-policy";
        public static string EventsFile => Path.Combine(UnityEngine.Application.persistentDataPath, "analytics-events.jsonl");

        static void RequireInitialized()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                throw new ServicesInitializationException("The Analytics service has not been initialized. Call UnityServices.InitializeAsync() first.");
        }
        public void StartDataCollection() { RequireInitialized(); collecting = true; }
        public void StopDataCollection() { RequireInitialized(); collecting = false; }
        /// <summary>Events are written out as they are recorded, so nothing waits for a flush.</summary>
        public void Flush() => RequireInitialized();

        public void CustomData(string _eventName) => CustomData(_eventName, new Dictionary<string, object>());
        public void CustomData(string _eventName, IDictionary<string, object> _parameters)
        {
            RequireInitialized();
            if (!collecting) return;
            var e = new RecordedEvent { name = _eventName, parameters = new Dictionary<string, object>(_parameters), time = DateTime.UtcNow };
            Directory.CreateDirectory(Path.GetDirectoryName(EventsFile));
            File.AppendAllText(EventsFile, JsonSerializer.Serialize(e, jsonOptions) + "\n");
        }
    }
}
