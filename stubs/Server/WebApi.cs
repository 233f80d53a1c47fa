// Stand-in for the onboarding Web API: the paths the app's WebAPIService calls, JSON shaped like the app's models, served from
// DataStore; PUTs and POSTs change the data (instruction, task and step status, notifications, candidate flags) and tell the hub of task status changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace VirtualTracker.Server
{
    public static class WebApi
    {
        private static readonly string[] InstructionStatuses = { "Open", "Complete" };
        private static readonly string[] TaskStatuses = { "Locked", "Open", "Complete", "Verifying" };

        public static void Map(WebApplication app)
        {
            var hub = app.Services.GetService(typeof(IHubContext<JourneyHub>)) as IHubContext<JourneyHub>;

            app.MapGet("/candidate/{c}/requisition/{r}", (string c, string r, HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, c, r, () => store.Candidate));

            app.MapGet("/candidate/{c}/requisition/{r}/journey/attachments", (string c, string r, HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, c, r, () => new JsonObject
                {
                    ["HiringManager"] = store.HiringManager?.DeepClone(),
                    ["Steps"] = store.Root["Journey"]["Steps"].DeepClone()
                }));

            app.MapGet("/candidate/{c}/requisition/{r}/journey/support", (string c, string r, HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, c, r, () =>
                {
                    var support = store.Root["Support"].DeepClone().AsObject();
                    support["HiringManager"] = store.HiringManager?.DeepClone();
                    return support;
                }));

            app.MapPut("/candidate/{c}/requisition/{r}/journey/instruction/{id:long}/{status}", async (string c, string r, long id, string status, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, c, r);
                if (denied != null)
                {
                    return denied;
                }
                status = InstructionStatuses.FirstOrDefault(s => s.Equals(status, StringComparison.OrdinalIgnoreCase));
                if (status == null)
                {
                    return Results.BadRequest(new { error = "status must be Open or Complete" });
                }
                var changes = new List<(long taskId, string taskStatus)>();
                lock (store.Sync)
                {
                    var found = store.Steps.SelectMany(step => store.Tasks(step).Select(task => (step, task)))
                        .SelectMany(st => store.Instructions(st.task).Select(i => (st.step, st.task, instruction: i)))
                        .FirstOrDefault(x => DataStore.Id(x.instruction, "InstructionId") == id);
                    if (found.instruction == null)
                    {
                        return Results.NotFound();
                    }
                    found.instruction["Status"] = status;
                    UpdateTask(store, found.step, found.task, changes);
                }
                await SendTaskChanges(hub, store.CandidateNumber, changes);
                return Results.Json(true);
            });

            app.MapPut("/candidate/{c}/requisition/{r}/journey/task/{id:long}/{status}", async (string c, string r, long id, string status, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, c, r);
                if (denied != null)
                {
                    return denied;
                }
                status = TaskStatuses.FirstOrDefault(s => s.Equals(status, StringComparison.OrdinalIgnoreCase));
                if (status == null)
                {
                    return Results.BadRequest(new { error = "status must be Locked, Open, Complete or Verifying" });
                }
                var changes = new List<(long taskId, string taskStatus)>();
                lock (store.Sync)
                {
                    var found = store.Steps.SelectMany(step => store.Tasks(step).Select(task => (step, task)))
                        .FirstOrDefault(x => DataStore.Id(x.task, "TaskId") == id);
                    if (found.task == null)
                    {
                        return Results.NotFound();
                    }
                    var instructionStatus = status == "Complete" || status == "Verifying" ? "Complete" : "Open";
                    foreach (var instruction in store.Instructions(found.task).Where(i => !IsInformation(i)))
                    {
                        instruction["Status"] = instructionStatus;
                    }
                    SetTaskStatus(store, found.task, status);
                    changes.Add((id, status));
                    UpdateStep(store, found.step);
                }
                await SendTaskChanges(hub, store.CandidateNumber, changes);
                return Results.Json(true);
            });

            app.MapPut("/candidate/update/notification/{c}/requisition/{r}/{flag}", (string c, string r, string flag, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, c, r);
                if (denied != null)
                {
                    return denied;
                }
                var property = flag.Equals("FirstTask", StringComparison.OrdinalIgnoreCase) ? "IsFirstTaskCompleted"
                    : flag.Equals("FirstStep", StringComparison.OrdinalIgnoreCase) ? "IsFirstStepCompleted" : null;
                if (property == null)
                {
                    return Results.BadRequest(new { error = "flag must be FirstTask or FirstStep" });
                }
                lock (store.Sync)
                {
                    store.Candidate[property] = true;
                }
                return Results.Json(true);
            });

            app.MapGet("/notifications/candidate/{c}/requisition/{r}", (string c, string r, HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, c, r, () => new JsonArray(DataStore.Array(store.Notifications)
                    .OrderByDescending(n => DateTimeOffset.TryParse((string)n["Date"], out var d) ? d : DateTimeOffset.MinValue)
                    .Select(n => n.DeepClone()).ToArray())));

            app.MapPost("/notifications", async (HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, null, null);
                if (denied != null)
                {
                    return denied;
                }
                JsonObject notification;
                try
                {
                    notification = (await JsonNode.ParseAsync(request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true })) as JsonObject;
                }
                catch (JsonException)
                {
                    notification = null;
                }
                if (notification == null || string.IsNullOrWhiteSpace((string)notification["NotificationMessage"]))
                {
                    return Results.BadRequest(new { error = "a notification with a NotificationMessage is expected" });
                }
                lock (store.Sync)
                {
                    var candidateId = (long)store.Candidate["CandidateId"];
                    if (notification["CandidateId"] != null && notification["CandidateId"].GetValue<long>() != 0
                        && notification["CandidateId"].GetValue<long>() != candidateId)
                    {
                        return Results.NotFound(new { error = "unknown candidate" });
                    }
                    notification["CandidateId"] = candidateId;
                    notification["NotificationId"] = DataStore.Array(store.Notifications).Select(n => DataStore.Id(n, "NotificationId")).DefaultIfEmpty(0).Max() + 1;
                    notification["Date"] ??= DataStore.Now();
                    notification["IsRead"] ??= false;
                    store.Notifications.Add(notification);
                    return Json(notification);
                }
            });

            app.MapPut("/notifications/{id:long}/read", (long id, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, null, null);
                if (denied != null)
                {
                    return denied;
                }
                lock (store.Sync)
                {
                    var notification = DataStore.Array(store.Notifications).FirstOrDefault(n => DataStore.Id(n, "NotificationId") == id);
                    if (notification == null)
                    {
                        return Results.NotFound();
                    }
                    notification["IsRead"] = true;
                }
                return Results.Json(true);
            });

            app.MapPut("/notifications/candidate/{c}/requisition/{r}/read", (string c, string r, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var denied = Check(request, store, tokens, c, r);
                if (denied != null)
                {
                    return denied;
                }
                lock (store.Sync)
                {
                    foreach (var notification in DataStore.Array(store.Notifications))
                    {
                        notification["IsRead"] = true;
                    }
                }
                return Results.Json(true);
            });

            app.MapGet("/identity", (HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, null, null, () => store.Root["Employee"]));

            app.MapGet("/identity/entitlements", (HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, null, null, () => store.Root["Entitlement"]));

            app.MapGet("/configuration/{platform}/{version}/support", (string platform, string version, DataStore store) =>
            {
                lock (store.Sync)
                {
                    var known = DataStore.Array(store.Root["SupportedVersions"]).FirstOrDefault(v =>
                        string.Equals((string)v["Platform"], platform, StringComparison.OrdinalIgnoreCase) && (string)v["Version"] == version);
                    return Json(known ?? new JsonObject { ["Platform"] = platform, ["Version"] = version, ["IsSupported"] = false });
                }
            });

            app.MapGet("/geocoding", (string address, DataStore store) =>
            {
                var key = Normalize(address);
                lock (store.Sync)
                {
                    return Json(new JsonArray(DataStore.Array(store.Root["Geocoding"])
                        .Where(g => Normalize((string)g["Address"]) == key)
                        .Select(g => (JsonNode)new JsonObject { ["Latitude"] = g["Latitude"].DeepClone(), ["Longitude"] = g["Longitude"].DeepClone() })
                        .ToArray()));
                }
            });

            // The trackers' server (it commands the trackers): records the chosen controllers; an SDK installation advances on each poll.
            app.MapGet("/trackers", (HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, null, null, () => new JsonObject { ["Trackers"] = store.Root["Trackers"]?.DeepClone() ?? new JsonArray() }));

            app.MapPut("/trackers/{id:long}/status", async (long id, HttpRequest request, DataStore store, TokenService tokens) =>
            {
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                return ForCandidate(request, store, tokens, null, null, () =>
                {
                    var tracker = DataStore.Array(store.Root["Trackers"]).FirstOrDefault(t => DataStore.Id(t, "Id") == id);
                    if (tracker == null)
                    {
                        return false;
                    }
                    tracker["ChosenControllers"] = body?["Controllers"]?.DeepClone();
                    tracker["Progress"] = 0;
                    return true;
                });
            });

            app.MapGet("/trackers/{id:long}/progress", (long id, HttpRequest request, DataStore store, TokenService tokens) =>
                ForCandidate(request, store, tokens, null, null, () =>
                {
                    var tracker = DataStore.Array(store.Root["Trackers"]).FirstOrDefault(t => DataStore.Id(t, "Id") == id);
                    if (tracker == null)
                    {
                        return null;
                    }
                    var progress = Math.Min(12, ((int?)tracker["Progress"] ?? 0) + 6);
                    tracker["Progress"] = progress;
                    return new JsonObject { ["Progress"] = progress, ["Error"] = null };
                }));

            app.MapGet("/pages/{name}", (string name, DataStore store) =>
            {
                lock (store.Sync)
                {
                    var page = (string)store.Root["Pages"]?[name];
                    return page == null ? Results.NotFound() : Results.Content(page, "text/html");
                }
            });

            app.MapGet("/files/{name}", (string name) =>
            {
                var path = Path.Combine(Path.GetDirectoryName(typeof(WebApi).Assembly.Location), "files", Path.GetFileName(name));
                if (!File.Exists(path))
                {
                    return Results.NotFound();
                }
                var type = Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".png" => "image/png",
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".pdf" => "application/pdf",
                    _ => "application/octet-stream"
                };
                return Results.File(path, type);
            });
        }

        private static string Normalize(string address)
        {
            return string.Join(" ", (address ?? string.Empty).Split(new[] { ' ', ',', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
        }

        private static bool IsInformation(JsonObject instruction)
        {
            return string.Equals((string)instruction["InstructionType"], "Information", StringComparison.OrdinalIgnoreCase);
        }

        private static void SetTaskStatus(DataStore store, JsonObject task, string status)
        {
            task["Status"] = status;
            foreach (var instruction in store.Instructions(task))
            {
                instruction["TaskStatus"] = status;
            }
        }

        private static void UpdateTask(DataStore store, JsonObject step, JsonObject task, List<(long, string)> changes)
        {
            var status = (string)task["Status"];
            if (status == "Locked")
            {
                return;
            }
            var done = store.Instructions(task).Where(i => !IsInformation(i)).All(i => (string)i["Status"] == "Complete");
            var verifying = (store.Root["VerifyingTasks"] as JsonArray)?.Any(n => string.Equals((string)n, (string)task["TaskName"], StringComparison.OrdinalIgnoreCase)) == true;
            var newStatus = done ? (verifying ? "Verifying" : "Complete") : "Open";
            if (newStatus != status)
            {
                SetTaskStatus(store, task, newStatus);
                changes.Add((DataStore.Id(task, "TaskId"), newStatus));
                UpdateStep(store, step);
            }
        }

        private static void UpdateStep(DataStore store, JsonObject step)
        {
            var tasks = store.Tasks(step).ToList();
            var complete = tasks.Count > 0 && tasks.All(t => (string)t["Status"] == "Complete");
            var status = (string)step["Status"];
            if (complete && status != "Complete")
            {
                step["Status"] = "Complete";
                var next = store.Steps.Where(s => (int?)s["SortOrder"] > (int?)step["SortOrder"]).OrderBy(s => (int?)s["SortOrder"]).FirstOrDefault();
                if (next != null && (string)next["Status"] == "Locked")
                {
                    next["Status"] = "Open";
                    foreach (var task in store.Tasks(next).Where(t => (string)t["Status"] == "Locked"))
                    {
                        SetTaskStatus(store, task, "Open");
                    }
                }
            }
            else if (!complete && status == "Complete")
            {
                step["Status"] = "Open";
            }
        }

        private static async Task SendTaskChanges(IHubContext<JourneyHub> hub, string candidateNumber, List<(long taskId, string taskStatus)> changes)
        {
            foreach (var (taskId, taskStatus) in changes)
            {
                await hub.Clients.Group(candidateNumber).SendAsync("TaskStatusChanged", taskId, taskStatus);
            }
        }

        private static IResult Check(HttpRequest request, DataStore store, TokenService tokens, string candidateNumber, string requisitionNumber)
        {
            var (ok, payload) = tokens.FromRequest(request);
            if (!ok)
            {
                return Results.Unauthorized();
            }
            lock (store.Sync)
            {
                if (payload != null && !store.IsCandidate((string)payload["candidate_number"], null))
                {
                    return Results.Unauthorized();
                }
                if (candidateNumber != null && !store.IsCandidate(candidateNumber, requisitionNumber))
                {
                    return Results.NotFound(new { error = "unknown candidate or requisition" });
                }
            }
            return null;
        }

        private static IResult ForCandidate(HttpRequest request, DataStore store, TokenService tokens, string c, string r, Func<JsonNode> read)
        {
            var denied = Check(request, store, tokens, c, r);
            if (denied != null)
            {
                return denied;
            }
            lock (store.Sync)
            {
                return Json(read());
            }
        }

        private static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static IResult Json(JsonNode node)
        {
            return Results.Content(node?.ToJsonString(Output) ?? "null", "application/json");
        }
    }
}
