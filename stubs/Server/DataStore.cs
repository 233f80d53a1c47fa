// Stand-in for the onboarding Web API's database: the seed file's JSON, kept in memory and changed by the API's PUTs and POSTs.
// In seed strings, "{server}" becomes the server's base URL and "today", "today+N", "today-N" a date N days from today (09:00 local).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace VirtualTracker.Server
{
    public class DataStore
    {
        private static readonly Regex RelativeDate = new Regex(@"^today(?<days>[+-]\d+)?$");

        public DataStore(string seedFile, string baseUrl)
        {
            var options = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
            Root = Resolve(JsonNode.Parse(File.ReadAllText(seedFile), options), baseUrl).AsObject();
        }

        public object Sync { get; } = new object();

        public JsonObject Root { get; }

        public JsonObject Candidate => Root["Candidate"].AsObject();

        public JsonObject HiringManager => Root["HiringManager"]?.AsObject();

        public string CandidateNumber => (string)Candidate["CandidateNumber"];

        public string RequisitionNumber => (string)Candidate["RequisitionNumber"];

        public string SigningKey => (string)Root["SigningKey"];

        public bool IsCandidate(string candidateNumber, string requisitionNumber)
        {
            return string.Equals(candidateNumber, CandidateNumber, StringComparison.OrdinalIgnoreCase)
                && (requisitionNumber == null || string.Equals(requisitionNumber, RequisitionNumber, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<JsonObject> Steps => Array(Root["Journey"]?["Steps"]);

        public IEnumerable<JsonObject> Tasks(JsonObject step) => Array(step["Tasks"]);

        public IEnumerable<JsonObject> Instructions(JsonObject task) => Array(task["Instructions"]);

        public JsonArray Notifications => Root["Notifications"].AsArray();

        public static IEnumerable<JsonObject> Array(JsonNode node)
        {
            return node is JsonArray array ? array.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();
        }

        public static long Id(JsonObject item, string name)
        {
            var value = item[name];
            return value == null ? 0 : value.GetValue<long>();
        }

        public static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

        private static JsonNode Resolve(JsonNode node, string baseUrl)
        {
            if (node is JsonObject obj)
            {
                foreach (var name in obj.Select(p => p.Key).ToList())
                {
                    var resolved = Resolve(obj[name], baseUrl);
                    if (resolved != obj[name])
                    {
                        obj[name] = resolved;
                    }
                }
            }
            else if (node is JsonArray array)
            {
                for (var i = 0; i < array.Count; i++)
                {
                    var resolved = Resolve(array[i], baseUrl);
                    if (resolved != array[i])
                    {
                        array[i] = resolved;
                    }
                }
            }
            else if (node is JsonValue value && value.TryGetValue(out string text))
            {
                var match = RelativeDate.Match(text);
                if (match.Success)
                {
                    var days = match.Groups["days"].Success ? int.Parse(match.Groups["days"].Value) : 0;
                    var date = DateTime.Today.AddDays(days).AddHours(9);
                    return JsonValue.Create(new DateTimeOffset(date).ToString("yyyy-MM-ddTHH:mm:sszzz"));
                }
                if (text.Contains("{server}"))
                {
                    return JsonValue.Create(text.Replace("{server}", baseUrl));
                }
            }
            return node;
        }
    }
}
