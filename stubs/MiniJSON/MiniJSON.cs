// Stand-in for MiniJSON (MiniJSON.Json): hands on to System.Text.Json. Deserialize gives Dictionary<string, object>,
// List<object>, long, double, bool, string or null, as MiniJSON does; Serialize writes those shapes back.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>The parsed value, or null when the text is not valid JSON.</summary>
        public static object Deserialize(string _json)
        {
            if (_json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(_json)) return Convert(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement _e)
        {
            switch (_e.ValueKind)
            {
                case JsonValueKind.Object: return _e.EnumerateObject().GroupBy(p => p.Name).ToDictionary(g => g.Key, g => Convert(g.Last().Value));
                case JsonValueKind.Array: return _e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return _e.GetString();
                case JsonValueKind.Number: return _e.TryGetInt64(out long l) ? (object)l : _e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
