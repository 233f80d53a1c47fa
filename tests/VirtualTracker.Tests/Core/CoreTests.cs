// The app's core (BaseViewModel's loads, WebAPIService, storage, due-date and session rules) against the in-process Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Server;
using VirtualTracker.Validation;
using VirtualTracker.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace VirtualTracker.Tests.Core
{
    /// <summary>Two servers on free ports: one with the seed, one with the seed's notifications, locations and entitlements emptied.</summary>
    public sealed class CoreServers : IDisposable
    {
        /// <summary>
        /// Starts the normal server on one free port. It then loads the seed.json that sits beside
        /// the ServerHost assembly, empties the notifications, employee locations and entitlements,
        /// writes the result to a temp file, and starts a second server from that file on another
        /// port.
        /// </summary>
        public CoreServers()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            Server = ServerHost.Start(Url);
            // The server's DataStore is taken from its service container, so tests can read and
            // change the live data behind the API.
            Store = (DataStore)Server.Services.GetService(typeof(DataStore));

            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location), "seed.json"))).AsObject();
            seed["Notifications"] = new JsonArray();
            seed["Employee"]["locations"] = new JsonArray();
            seed["Entitlement"]["entitlements"] = new JsonArray();
            // The random Guid in the name keeps this temp file apart from any other run's file.
            EmptySeedFile = Path.Combine(Path.GetTempPath(), "vt-core-empty-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(EmptySeedFile, seed.ToJsonString());
            EmptyUrl = "http://127.0.0.1:" + FreePort() + "/";
            EmptyServer = ServerHost.Start(EmptyUrl, EmptySeedFile);
        }

        public string Url { get; }
        public Microsoft.AspNetCore.Builder.WebApplication Server { get; }
        public DataStore Store { get; }
        public string EmptyUrl { get; }
        public Microsoft.AspNetCore.Builder.WebApplication EmptyServer { get; }
        private string EmptySeedFile { get; }

        /// <summary>
        /// Stops both servers and deletes the temp seed file, once all tests of the class have
        /// finished.
        /// </summary>
        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            EmptyServer.StopAsync().GetAwaiter().GetResult();
            File.Delete(EmptySeedFile);
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused loopback port. The listener
        /// is stopped right away, so the port is handed on for the server to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// In the "App" collection, so these tests do not run alongside AndroidTests. Each test sets
    /// process-wide state: environment variables, the Connectivity state and the static
    /// AppUtilities.Candidate.
    /// </summary>
    [Collection("App")]
    public class CoreTests : IClassFixture<CoreServers>, IDisposable
    {
        /// <summary>
        /// Both servers, shared across the class; tests change which one the app calls through
        /// VIRTUALTRACKER_SERVER.
        /// </summary>
        private readonly CoreServers servers;
        /// <summary>
        /// A unique folder per test, so values kept by LocalStorageHelper never carry over from one
        /// test to the next.
        /// </summary>
        private readonly string dataFolder;

        public CoreTests(CoreServers servers)
        {
            this.servers = servers;
            // Clears the Forms host left by the previous test before this one sets up its own
            // state.
            Xamarin.Forms.Host.Reset();
            dataFolder = Path.Combine(Path.GetTempPath(), "vt-core-" + Guid.NewGuid().ToString("N"));
            // The app reads its data folder and server address from these two variables. Tests
            // that switch to EmptyUrl are undone here, at the start of the next test.
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_DATA", dataFolder);
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", servers.Url);
            // Every test starts online; the offline test turns the network off itself, and Dispose
            // turns it back on.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // A fresh Candidate, so nothing kept by an earlier test's load leaks into this one.
            AppUtilities.Candidate = new Candidate();
        }

        public void Dispose()
        {
            // Restored even when a test fails before it can turn the network back on itself.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
        }

        /// <summary>Runs app work that awaits the main thread (Device.InvokeOnMainThreadAsync), pumping the Forms queue until it ends.</summary>
        private static void RunOnHost(Func<Task> work)
        {
            // Exceptions the Forms host reports while work runs are swallowed. A failure inside
            // work still reaches the test through the task's result.
            Action<Exception> ignore = ex => { };
            Xamarin.Forms.Host.UnhandledException += ignore;
            try
            {
                // The work runs on the thread pool so this thread stays free to run the Forms
                // queue, which the work waits on for its main-thread calls.
                var task = Task.Run(work);
                // The pumping stops after 20 seconds; each PumpOne call waits at most 20 ms for a
                // queued item.
                var end = DateTime.UtcNow.AddSeconds(20);
                while (!task.IsCompleted && DateTime.UtcNow < end)
                {
                    Xamarin.Forms.Host.PumpOne(TimeSpan.FromMilliseconds(20));
                }
                // A timeout fails the test here instead of leaving it hanging.
                Assert.True(task.IsCompleted, "the app's work did not end");
                // Throws any exception the work ended with.
                task.GetAwaiter().GetResult();
            }
            finally
            {
                Xamarin.Forms.Host.UnhandledException -= ignore;
            }
        }

        /// <summary>
        /// Puts the seed's candidate and requisition numbers into local storage. Without them the
        /// loads below return nothing, as the WithoutCandidateNumber test shows.
        /// </summary>
        private async Task SignInAsSeededCandidate()
        {
            await LocalStorageHelper.StoreValue("CandiateNumber", servers.Store.CandidateNumber);
            await LocalStorageHelper.StoreValue("RequisitionNumber", servers.Store.RequisitionNumber);
        }

        [Fact]
        public void DueDateWarning_OnlyForOpenTasksDueWithinTheWarningDays()
        {
            // A fixed reference time, passed into every call, so the result does not depend on the
            // clock.
            var now = new DateTimeOffset(2026, 3, 10, 9, 0, 0, TimeSpan.Zero);
            Assert.True(DueDateValidator.IsDueDateWarning(now.AddDays(1), "Task", "Open", now));
            // The window includes its last day: exactly DueDateWarningDays ahead still warns, and
            // one day more does not.
            Assert.True(DueDateValidator.IsDueDateWarning(now.AddDays(AppConstant.DueDateWarningDays), "Task", "Open", now));
            // An overdue open task warns as well, three days late here.
            Assert.True(DueDateValidator.IsDueDateWarning(now.AddDays(-3), "Task", "Open", now));
            Assert.False(DueDateValidator.IsDueDateWarning(now.AddDays(AppConstant.DueDateWarningDays + 1), "Task", "Open", now));
            Assert.False(DueDateValidator.IsDueDateWarning(now.AddDays(-3), "Task", "Complete", now));
            Assert.False(DueDateValidator.IsDueDateWarning(now.AddDays(-3), "Task", "Verifying", now));
            Assert.False(DueDateValidator.IsDueDateWarning(now.AddDays(-3), "Task", "Locked", now));
            // A default (unset) due date never warns.
            Assert.False(DueDateValidator.IsDueDateWarning(default, "Task", "Open", now));
        }

        [Fact]
        public void ModelRules_StatusIconsInitialsAndColours()
        {
            // InstructionStatus is the boolean view of Status: "Complete" is true and "Open" is
            // false.
            var instruction = new TaskInstruction { Status = "Open" };
            Assert.False(instruction.InstructionStatus);
            instruction.Status = "Complete";
            Assert.True(instruction.InstructionStatus);
            // The mapping works both ways: setting false writes "Open" back into Status.
            instruction.InstructionStatus = false;
            Assert.Equal("Open", instruction.Status);

            Assert.Equal(Enums.TaskStatus.Verifying, new ChecklistTask { Status = "Verifying" }.TaskStatus);
            var stage = new ChecklistStage { Status = "Open" };
            // One open task a day past due marks the whole stage as expired, and the stage's icon
            // becomes the warning icon.
            stage.Tasks.Add(new ChecklistTask { Status = "Open", DueDate = DateTimeOffset.Now.AddDays(-1) });
            Assert.True(stage.IsDueDateExpired);
            Assert.EndsWith("icon-status-icon-warning.svg", stage.GetStepIconSource(stage.Status));
            Assert.EndsWith("task-status-locked-icon.svg", stage.GetStepIconSource("Locked"));

            // Initials come from the first letters of the two words, upper-cased, even with a
            // double space between them. A missing name gives a null ShortName.
            Assert.Equal("JR", new HiringManager { EmployeeName = "jordan  rivera" }.ShortName);
            Assert.Null(new HiringManager().ShortName);
            // GetHexString gives the colour as lower-case hex.
            Assert.Equal("#00338e", ColorHelpers.GetHexString(Xamarin.Forms.Color.FromHex("#00338E")));
        }

        [Fact]
        public async Task LoadCandidateData_FillsCandidateAndStoresItsNumbers()
        {
            await SignInAsSeededCandidate();
            var viewModel = new BaseViewModel();

            // The argument false is passed on every call in these tests.
            await viewModel.LoadCandidateData(false);

            var seed = servers.Store.Candidate;
            Assert.NotNull(viewModel.CandidateData);
            Assert.Equal((string)seed["CandidateNumber"], viewModel.CandidateData.CandidateNumber);
            // EstimatedStartDateString is EstimatedStartDate formatted as "MMM dd, yyyy". The next
            // check makes sure the date was set.
            Assert.Equal(string.Format("{0:MMM dd, yyyy}", viewModel.CandidateData.EstimatedStartDate), viewModel.CandidateData.EstimatedStartDateString);
            Assert.False(string.IsNullOrEmpty(viewModel.CandidateData.EstimatedStartDateString));
            Assert.Equal((string)seed["EmployeeId"], LocalStorageHelper.GetValue("EmployeeId"));
            Assert.Equal(viewModel.CandidateData.CandidateId.ToString(), LocalStorageHelper.GetValue("CandidateId"));
        }

        [Fact]
        public async Task LoadCandidateData_WithoutCandidateNumber_LeavesCandidateEmpty()
        {
            // No candidate number is stored, so the load ends with no candidate and stores no
            // EmployeeId.
            var viewModel = new BaseViewModel();

            await viewModel.LoadCandidateData(false);

            Assert.Null(viewModel.CandidateData);
            Assert.Null(LocalStorageHelper.GetValue("EmployeeId"));
        }

        [Fact]
        public async Task LoadCandidateData_WithoutConnection_CallsNothing()
        {
            await SignInAsSeededCandidate();
            // With the connectivity flag set and the network off, the load fetches nothing.
            AppUtilities.IsConnectivityMessageDisplay = true;
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            var viewModel = new BaseViewModel();

            await viewModel.LoadCandidateData(false);

            Assert.Null(viewModel.CandidateData);
            // Even a direct GetAsync returns null while offline, so no request reaches the server.
            Assert.Null(await WebAPIService.Instance.GetAsync<Candidate>($"candidate/{servers.Store.CandidateNumber}/requisition/{servers.Store.RequisitionNumber}"));
            AppUtilities.IsConnectivityMessageDisplay = false;
        }

        [Fact]
        public async Task LoadFacilityLocation_PicksThePrimaryLocation()
        {
            // Any EmployeeId value is enough for the normal server to return the seed's locations.
            await LocalStorageHelper.StoreValue("EmployeeId", "any");
            var viewModel = new BaseViewModel();

            await viewModel.LoadFacilityLocation();

            Assert.True(viewModel.IsAccessible);
            Assert.NotNull(viewModel.PrimaryFacilityLocation);
            Assert.True(viewModel.PrimaryFacilityLocation.IsPrimary);
            // The seed must hold exactly one location with IsPrimary true; Single throws
            // otherwise.
            var primary = DataStore.Array(servers.Store.Root["Employee"]["locations"]).Single(l => (bool?)l["IsPrimary"] == true);
            Assert.Equal((string)primary["Name"], viewModel.PrimaryFacilityLocation.Name);
        }

        [Fact]
        public async Task LoadFacilityLocation_WithoutEmployeeOrLocations_IsNotAccessible()
        {
            // Starting from true shows that the load itself sets IsAccessible to false when no
            // EmployeeId is stored.
            var viewModel = new BaseViewModel { IsAccessible = true };
            await viewModel.LoadFacilityLocation();
            Assert.False(viewModel.IsAccessible);

            // The empty server has no locations, so even with an EmployeeId there is no primary
            // location.
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", servers.EmptyUrl);
            await LocalStorageHelper.StoreValue("EmployeeId", "any");
            viewModel = new BaseViewModel { IsAccessible = true };
            await viewModel.LoadFacilityLocation();
            Assert.False(viewModel.IsAccessible);
            Assert.Null(viewModel.PrimaryFacilityLocation);
        }

        [Fact]
        public void StripTags_KeepsTheTextAndItsSlashes()
        {
            // The tags go, including a self-closing <br/>, while slashes in the text itself, as in
            // a date or "and/or", stay.
            Assert.Equal("Bring your ID on 12/15 and/or your passport.", new BaseViewModel().StripTagsCharArray("<p>Bring your ID on <b>12/15</b> and/or your passport.<br/></p>"));
        }

        [Fact]
        public async Task UpdateNotificationCount_StoresTheUnreadCount()
        {
            await SignInAsSeededCandidate();
            // Anything whose IsRead is not true counts as unread, so a missing flag counts too.
            var unread = DataStore.Array(servers.Store.Notifications).Count(n => (bool?)n["IsRead"] != true);
            bool? hasUnread = null;
            string badge = null;
            var subscriber = new object();
            Action<bool> listener = value => hasUnread = value;
            // UpdateNotificationCount reports whether anything is unread through this static event
            // and sends the count as text on "badge_count". Both are removed in finally so later
            // tests do not receive them.
            BaseViewModel.Notification.ReloadNotifications += listener;
            Xamarin.Forms.MessagingCenter.Subscribe<string>(subscriber, "badge_count", count => badge = count);
            try
            {
                // The update waits on the main thread, so it must run through RunOnHost to finish.
                RunOnHost(() => new BaseViewModel().UpdateNotificationCount());
            }
            finally
            {
                BaseViewModel.Notification.ReloadNotifications -= listener;
                Xamarin.Forms.MessagingCenter.Unsubscribe<string>(subscriber, "badge_count");
            }

            Assert.True(unread > 0, "the seed should hold unread notifications");
            Assert.Equal(unread.ToString(), LocalStorageHelper.GetValue("NotificationCount"));
            Assert.Equal(unread.ToString(), badge);
            Assert.True(hasUnread);

            // All read: the stored count and the badge go to zero.
            var saved = servers.Store.Notifications.DeepClone();
            // Subscribed again because the finally block above removed the first subscription.
            Xamarin.Forms.MessagingCenter.Subscribe<string>(subscriber, "badge_count", count => badge = count);
            try
            {
                // With every notification read, the stored count and the badge both become "0",
                // not an empty value.
                lock (servers.Store.Sync)
                    foreach (var n in servers.Store.Notifications)
                        n["IsRead"] = true;
                RunOnHost(() => new BaseViewModel().UpdateNotificationCount());
            }
            finally
            {
                Xamarin.Forms.MessagingCenter.Unsubscribe<string>(subscriber, "badge_count");
                lock (servers.Store.Sync)
                    servers.Store.Root["Notifications"] = saved;
            }
            Assert.Equal("0", LocalStorageHelper.GetValue("NotificationCount"));
            Assert.Equal("0", badge);
        }

        [Fact]
        public async Task UpdateNotificationCount_WithNoNotificationsOrNoCandidate_StoresNothing()
        {
            // With no candidate number, nothing is written to NotificationCount.
            RunOnHost(() => new BaseViewModel().UpdateNotificationCount());
            Assert.Null(LocalStorageHelper.GetValue("NotificationCount"));

            // On the empty server a signed-in candidate has no notifications at all; that also
            // leaves NotificationCount unset rather than "0".
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", servers.EmptyUrl);
            await SignInAsSeededCandidate();
            RunOnHost(() => new BaseViewModel().UpdateNotificationCount());
            Assert.Null(LocalStorageHelper.GetValue("NotificationCount"));
        }

        [Fact]
        public async Task WebApiService_ReachesTheJourneyAndChangesAnInstruction()
        {
            await SignInAsSeededCandidate();
            string c = servers.Store.CandidateNumber, r = servers.Store.RequisitionNumber;
            var path = $"candidate/{c}/requisition/{r}/journey/attachments";

            // The string.Empty argument is passed along with the path, as in the later reads.
            var journey = await WebAPIService.Instance.GetAsync<Journey>(path, string.Empty);
            Assert.NotEmpty(journey.Steps);
            // Takes the first checkbox instruction of an open task; tasks without instructions
            // count as an empty list.
            var instruction = journey.Steps.SelectMany(s => s.Tasks).Where(t => t.Status == "Open")
                .SelectMany(t => t.Instructions ?? new Instruction[0]).First(i => i.InstructionType == "Checkbox");
            // Flips the current status, so the PUT always asks for a real change and the test
            // works on a store a prior test left changed.
            var status = instruction.Status == "Complete" ? "Open" : "Complete";

            // The new status is the last segment of the PUT path, and the request has no body.
            Assert.True(await WebAPIService.Instance.PutAsync<bool, string>($"candidate/{c}/requisition/{r}/journey/instruction/{instruction.InstructionId}/{status}", null));

            journey = await WebAPIService.Instance.GetAsync<Journey>(path, string.Empty);
            var changed = journey.Steps.SelectMany(s => s.Tasks).SelectMany(t => t.Instructions ?? new Instruction[0]).Single(i => i.InstructionId == instruction.InstructionId);
            Assert.Equal(status, changed.Status);
            // An unknown candidate gives null instead of throwing.
            Assert.Null(await WebAPIService.Instance.GetAsync<Journey>("candidate/nobody/requisition/none/journey/attachments"));
            // An unknown path gives an empty string from GetAsyncResult.
            Assert.Equal(string.Empty, await WebAPIService.Instance.GetAsyncResult("no/such/path"));
        }

        [Fact]
        public async Task Session_ExpiresAfterTheTimeout()
        {
            var now = DateTime.Now;
            // With no LastActiveDateTime stored, the session counts as not expired.
            Assert.False(WebAPIService.Instance.IsSessionExpired(now));

            await LocalStorageHelper.StoreValue("LastActiveDateTime", now.AddMinutes(-5).ToString());
            Assert.False(WebAPIService.Instance.IsSessionExpired(now));

            // One minute past SessionTimeoutMinutes, counted back from the same now passed in,
            // makes the session expired.
            await LocalStorageHelper.StoreValue("LastActiveDateTime", now.AddMinutes(-AppConstant.SessionTimeoutMinutes - 1).ToString());
            Assert.True(WebAPIService.Instance.IsSessionExpired(now));
        }
        [Fact]
        public async Task WebApiService_ReachesTheOtherPathsTheAppCalls()
        {
            // No sign-in here: these reads and writes use the seed's numbers directly in their
            // paths.
            string c = servers.Store.CandidateNumber, r = servers.Store.RequisitionNumber;
            var support = await WebAPIService.Instance.GetAsync<Support>($"candidate/{c}/requisition/{r}/journey/support", "");
            Assert.NotEmpty(support.Steps);
            Assert.NotNull(support.HiringManager);
            Assert.NotEmpty((await WebAPIService.Instance.GetAsync<Entitlement>("identity/entitlements", "")).entitlements);
            Assert.NotNull(await WebAPIService.Instance.GetAsync<SupportedVersion>("configuration/android/1.0.0/support", ""));

            // The posted notification comes back with the id the server gave it, which must be
            // positive.
            var posted = await WebAPIService.Instance.PostAsync<Notification, Notification>("notifications", new Notification
            {
                IsRead = false,
                Date = DateTime.Now,
                NotificationMessage = "core test",
                NotificationType = Enums.NotificationType.FirstTask,
                CandidateId = (long)servers.Store.Candidate["CandidateId"],
                PerformedBy = 1,
                PerformedByName = "Onboard Me"
            });
            Assert.True(posted.NotificationId > 0);
            var notifications = await WebAPIService.Instance.GetAsync<IEnumerable<Notification>>($"notifications/candidate/{c}/requisition/{r}");
            Assert.Contains(notifications, n => n.NotificationId == posted.NotificationId && n.NotificationType == Enums.NotificationType.FirstTask && !n.IsRead);

            // The notification type goes in the query string as its integer value; afterwards the
            // candidate reads back with IsFirstTaskCompleted set.
            Assert.True(await WebAPIService.Instance.PutAsync<bool, string>($"candidate/update/notification/{c}/requisition/{r}/FirstTask?type={(int)Enums.NotificationType.FirstTask}", string.Empty));
            Assert.True((await WebAPIService.Instance.GetAsync<Candidate>($"candidate/{c}/requisition/{r}")).IsFirstTaskCompleted);
        }

        [Fact]
        public async Task WebApiService_SendsTheStoredTokenAsBearer()
        {
            await SignInAsSeededCandidate();
            var path = $"candidate/{servers.Store.CandidateNumber}/requisition/{servers.Store.RequisitionNumber}";
            Assert.NotNull(await WebAPIService.Instance.GetAsync<Candidate>(path));

            // A token this server does not accept makes the same read give null, so the stored
            // AccessToken does reach the request.
            await LocalStorageHelper.StoreValue("AccessToken", "not-a-token-of-this-server");
            Assert.Null(await WebAPIService.Instance.GetAsync<Candidate>(path));
        }

        [Fact]
        public async Task SignalRService_PassesATaskReopenedOnTheServerToTheJourney()
        {
            string c = servers.Store.CandidateNumber, r = servers.Store.RequisitionNumber;
            // The first open task in the seed, found by walking each step's tasks in order.
            var task = servers.Store.Steps.SelectMany(s => servers.Store.Tasks(s)).First(t => (string)t["Status"] == "Open");
            var taskId = DataStore.Id(task, "TaskId");
            long? reopened = null;
            var subscriber = new object();
            // The service sends the reopened task's id on "statusChangedToOpen", and this handler
            // records it.
            Xamarin.Forms.MessagingCenter.Subscribe<string, long>(subscriber, "statusChangedToOpen", (sender, id) => reopened = id);
            var service = new SignalRService(new Microsoft.AspNetCore.SignalR.Client.HubConnectionBuilder());
            try
            {
                // Connecting before the PUTs ensures the hub connection is up when the server
                // sends the change.
                await service.ConnectAsync();
                Assert.True(service.IsConnected);
                Assert.True(await WebAPIService.Instance.PutAsync<bool, string>($"candidate/{c}/requisition/{r}/journey/task/{taskId}/Complete", null));
                // Completing and then reopening the task makes a real change back to Open.
                Assert.True(await WebAPIService.Instance.PutAsync<bool, string>($"candidate/{c}/requisition/{r}/journey/task/{taskId}/Open", null));
                // Polls for up to ten seconds while RunOnHost runs the Forms queue, since the
                // message may arrive through a main-thread call.
                RunOnHost(async () =>
                {
                    var end = DateTime.UtcNow.AddSeconds(10);
                    while (reopened == null && DateTime.UtcNow < end)
                    {
                        await Task.Delay(20);
                    }
                });
                // The id received must be the task that was reopened.
                Assert.Equal(taskId, reopened);
            }
            finally
            {
                Xamarin.Forms.MessagingCenter.Unsubscribe<string, long>(subscriber, "statusChangedToOpen");
                // Disconnecting in finally keeps the hub connection from staying open after a
                // failed test.
                await service.DisconnectAsync();
            }
        }
    }
}
