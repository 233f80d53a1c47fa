// The Support, Notifications and Profile tabs, support detail, digital and facility access, the badge
// (jobs 14-19, 22, 34), driven on the phone against the in-process Server; plus the phone-number, expand, new-entitlement
// and welcome rules.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VirtualTracker.CustomRenderer;
using SupportSteps = VirtualTracker.Models.SupportSteps;
using VirtualTracker.Resources;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VirtualTracker.Tests.Tabs
{
    /// <summary>
    /// Tests the Support, Notifications and Profile tabs, support detail, digital and facility
    /// access and the notification badge. It also checks the phone-number, expand, new-entitlement
    /// and welcome rules. Screen tests sign in, tap through pages and check screen text, stored
    /// values and the lines printed for dialer, email, launcher, maps and clipboard. Rule tests
    /// call view model methods through Await, which needs each task to be complete once app.Do
    /// returns. Tests that change store data take a deep copy first and put it back in finally
    /// blocks, because the ServerFixture is shared across the class.
    /// </summary>
    [Collection("App")]
    public class TabsTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Matched as a substring of an image source, since the source text includes more than the
        /// file name.
        /// </summary>
        private const string ArrowDown = "arrow_down";
        private readonly ServerFixture server;
        private readonly AppDriver app;

        public TabsTests(ServerFixture server)
        {
            this.server = server;
            app = new AppDriver(server);
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Runs the async work inside app.Do and requires the task to be complete when Do returns.
        /// GetResult then rethrows any failure from the work. If the work returns null, IsCompleted
        /// throws a NullReferenceException.
        /// </summary>
        private void Await(Func<Task> work)
        {
            Task task = null;
            app.Do(() => task = work());
            Assert.True(task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Every change to the shared store goes through the store's Sync lock.
        /// </summary>
        private void Edit(Action<JsonObject> change)
        {
            lock (server.Store.Sync)
                change(server.Store.Root);
        }

        [Fact]
        public void Job14_SupportShowsContactsStepsExpandCallAndEmail()
        {
            app.SignIn();
            // Tap returns the screen text after the tap, which the following checks read.
            var screen = app.Tap("Support");
            Assert.IsType<Support>(app.Page);
            foreach (var text in new[] { "Questions about your onboarding?", "\"DW\"", "Dana Whitfield", "Onboard Me Support", "Offer Letter", "Screening" })
                Assert.Contains(text, screen);
            // Step descriptions stay hidden until a step is expanded.
            Assert.DoesNotContain("Questions about your offer or pay.", screen);

            screen = app.Tap(app.Image(ArrowDown));
            Assert.Contains("Questions about your offer or pay.", screen);
            // The dialer receives digits only, with the punctuation of the shown number removed.
            Assert.Contains(">> dialer: 8005550199", AppDriver.Printed(() => app.Tap("(800) 555-0199")));
            // The last label with the support email is tapped. The tap opens an email with the
            // fixed subject and also copies the address to the clipboard.
            var email = AppDriver.Printed(() => app.Tap(Host.Descendants(app.Page).OfType<Label>().Last(l => l.Text == "onboardme@example.org")));
            Assert.Contains(">> email: to=onboardme@example.org; subject=" + Labels.EmailSubject, email);
            Assert.Contains(">> clipboard: onboardme@example.org", email);
            Assert.DoesNotContain("Questions about your offer or pay.", app.Tap(app.Image("arrow_up")));

            // ElementAt(1) is the second visible down arrow, which expands the next step. Its
            // number with only an extension fails the phone rule and raises an alert.
            app.Tap(Host.Descendants(app.Page).OfType<Image>().Where(i => i.IsVisible && $"{i.Source}".Contains(ArrowDown)).ElementAt(1));
            Assert.Contains("This phone number is not valid.", app.Tap("ext. 4411"));
            app.Run("answer OK");
            // This email is sent through the launcher as a mailto link instead of the email
            // composer, and is still copied to the clipboard.
            email = AppDriver.Printed(() => app.Tap("badges@example.org"));
            Assert.Contains(">> launcher: mailto:badges@example.org", email);
            Assert.Contains(">> clipboard: badges@example.org", email);

            // An email and no further information: the email row still shows.
            var information = server.Store.Root["Support"]["Information"].DeepClone();
            Edit(root => root["Support"]["Information"] = null);
            try
            {
                app.Tap("Journey");
                screen = app.Tap("Support");
                Assert.DoesNotContain("Support is available", screen);
                Assert.Contains("onboardme@example.org", screen);
            }
            finally
            {
                Edit(root => root["Support"]["Information"] = information);
            }
        }

        [Fact]
        public void PhoneNumberRule_DigitsWithoutLeadingOneOrZeroAndTenToFourteenLong()
        {
            app.SignIn();
            var vm = new SupportViewModel();
            // A leading +1 or 1 is dropped and only digits are kept: "+1 (425) 555-0142" dials
            // 4255550142. The seven-digit "555-0142" is too short, so nothing is dialed and an
            // alert appears.
            Assert.Contains(">> dialer: 4255550142", AppDriver.Printed(() => app.Do(() => vm.PlacePhoneCall("+1 (425) 555-0142"))));
            Assert.Contains(">> dialer: 8005550123", AppDriver.Printed(() => app.Do(() => vm.PlacePhoneCall("1-800-555-0123"))));
            var shortNumber = AppDriver.Printed(() => app.Do(() => vm.PlacePhoneCall("555-0142")));
            Assert.DoesNotContain(">> dialer", shortNumber);
            Assert.Contains("This phone number is not valid.", app.ScreenText());
        }

        [Fact]
        public void ExpandRule_ArrowTogglesAndReloadKeepsExpandedSteps()
        {
            app.SignIn();
            var vm = new SupportViewModel();
            // Loads twice so that the expanded state of step index 1 has to survive a reload. The
            // other steps stay collapsed, and SortNumber counts from one, so index 1 reads "2.".
            Await(vm.LoadData);
            var step = vm.SupportData.Steps[1];
            vm.MoreCommand.Execute(step);
            Assert.True(step.IsExpanded);
            Assert.EndsWith("arrow_up.svg", step.ImageLogo);
            Await(vm.LoadData);
            Assert.Equal(new[] { false, true, false, false }, vm.SupportData.Steps.Select(s => s.IsExpanded));
            Assert.Equal("2.", vm.SupportData.Steps[1].SortNumber);
            // A second arrow command on the reloaded step collapses it.
            vm.MoreCommand.Execute(vm.SupportData.Steps[1]);
            Assert.False(vm.SupportData.Steps[1].IsExpanded);
        }

        [Fact]
        public void Job15_TappedStepOpensSupportDetailWithContactsAndBack()
        {
            app.SignIn();
            app.Tap("Support");
            // Tapping the Access step opens its detail page, whose email and call icons go to the
            // launcher and dialer.
            var screen = app.Tap("Access");
            Assert.IsType<SupportDetailPage>(app.Page);
            Assert.Contains("IT Service Desk", screen);
            Assert.Contains("Accounts, passwords and devices.", screen);
            Assert.Contains(">> launcher: mailto:servicedesk@example.org", AppDriver.Printed(() => app.Tap(app.Image("ic_email"))));
            Assert.Contains(">> dialer: 5035550175", AppDriver.Printed(() => app.Tap(app.Image("ic_call"))));
            app.Tap(app.Image("back-arrow-white"));
            Assert.IsType<Support>(app.Page);
        }

        [Fact]
        public void Job34_StepWithoutContactsIsACardAndViewModelIsDisposedOnLeaving()
        {
            app.SignIn();
            var screen = app.Tap("Support");
            // Exactly one step is drawn as a shadowed card, and it is First Day.
            var card = Assert.Single(Host.Descendants(app.Page).OfType<ContentViewWithShadow>());
            Assert.Equal("First Day", ((SupportSteps)card.BindingContext).Title);
            Assert.Contains("Your hiring manager meets you at the main entrance at 8 am.", screen);
            // The Support view model is kept, the tab is left, and then its DetailCommand is run.
            // Reopening the tab must still show the Support page.
            var vm = (SupportViewModel)app.Page.BindingContext;
            app.Tap("Journey");
            app.Do(() => vm.DetailCommand.Execute(vm.SupportData.Steps[0]));
            app.Tap("Support");
            Assert.IsType<Support>(app.Page);
        }

        [Fact]
        public void Job16_Job22_NotificationsListOpenRefreshBadgeAndEmptyMessage()
        {
            // The notifications are deep-copied and restored in finally, because the test replaces
            // them with an empty array.
            var saved = server.Store.Root["Notifications"].DeepClone();
            try
            {
                app.SignIn();
                var screen = app.Tap("Notifications");
                Assert.IsType<NotificationPage>(app.Page);
                // Yesterday's date in "MMM d" form must be on the list.
                foreach (var text in new[] { "Welcome", "Offer letter ready", "Health screening booked", DateTime.Today.AddDays(-1).ToString("MMM d") })
                    Assert.Contains(text, screen);
                var vm = (NotificationPageViewModel)app.Page.BindingContext;
                // Two notifications are unread and shown in bold. The stored count and the "(2)"
                // in the Shell description both match that number.
                Assert.Equal(new[] { false, false, true }, vm.Notifications.Select(n => n.IsRead));
                Assert.Equal(new[] { "Bold", "Bold", "None" }, vm.Notifications.Select(n => n.FontAttributeStyle));
                Assert.Equal("2", app.Stored("NotificationCount"));
                Assert.Contains("(2)", AndroidHost.Describe(Application.Current.MainPage));

                // Opening a notification lowers the stored count from 2 to 1, and the badge
                // follows.
                screen = app.Tap("Health screening booked");
                Assert.IsType<NotificationDetailPage>(app.Page);
                Assert.Contains("Your health screening appointment is booked.", screen);
                Assert.Equal("1", app.Stored("NotificationCount"));
                Assert.Contains("(1)", AndroidHost.Describe(Application.Current.MainPage));
                app.Run("back");

                Edit(root => root["Notifications"] = new JsonArray());
                // Finds the index that the screen dump gives the RefreshView and swipes it to
                // refresh. With no notifications left, the empty message shows and
                // HasNotifications is false.
                screen = app.Run("swipe " + Regex.Match(app.ScreenText(), @"\[(\d+)\] RefreshView").Groups[1].Value);
                Assert.Contains(Labels.NoNotificationsYet, screen);
                Assert.False(((NotificationPageViewModel)app.Page.BindingContext).HasNotifications);
            }
            finally
            {
                Edit(root => root["Notifications"] = saved);
            }
        }

        [Fact]
        public void Job17_ProfileShowsCandidateAndOpensDigitalAndFacilityAccess()
        {
            app.SignIn();
            var screen = app.Tap("Profile");
            Assert.Contains("Jordan Rivera", screen);
            Assert.Contains("Workday", screen);
            Assert.Contains("Riverside Medical Center", screen);
            // The first chevron opens digital access; the last one, after going back, opens
            // facility access.
            app.Tap(app.Image("chevronright"));
            Assert.IsType<DigitalAccessPage>(app.Page);
            app.Run("back");
            app.Tap(Host.Descendants(app.Page).OfType<Image>().Last(i => $"{i.Source}".Contains("chevronright")));
            Assert.IsType<FacilityAccessPage>(app.Page);
        }

        [Fact]
        public void Job18_DigitalAccessFlagsNewExpandsAndOpensDetail()
        {
            app.SignIn();
            // With Epic and Outlook already stored and logincount 5, only Workday is flagged as
            // new, with one visible side badge. Workday is then appended to the stored list.
            app.Store("DataAccessTools", "Epic,Outlook");
            app.Store("logincount", "5");
            var screen = app.Run("open DigitalAccess");
            var vm = (DigitalAccessViewModel)app.Page.BindingContext;
            Assert.Equal(new[] { "Workday" }, vm.DigitalAccessTools.Where(t => t.IsNew).Select(t => t.Name));
            Assert.Single(Host.Descendants(app.Page).OfType<Image>(), i => i.IsVisible && $"{i.Source}".Contains("sidebadge"));
            Assert.DoesNotContain(Labels.CheckBackSoon, screen);
            Assert.Equal("Epic,Outlook,Workday", app.Stored("DataAccessTools"));

            // The second down arrow expands a tool and shows its description. Its chevron opens
            // the detail page with the tool's setup state.
            Assert.Contains("E-mail and calendar.", app.Tap(Host.Descendants(app.Page).OfType<Image>().Where(i => $"{i.Source}".Contains(ArrowDown)).ElementAt(1)));
            screen = app.Tap(app.Image("chevronright"));
            Assert.IsType<DigitalAccessDetail>(app.Page);
            Assert.Contains("Being set up", screen);
            app.Run("back");
            Assert.IsType<DigitalAccessPage>(app.Page);
        }

        [Fact]
        public void NewEntitlementAndWelcomeRules()
        {
            app.SignIn();
            // At logincount 3 no tool is flagged as new and the welcome message shows.
            app.Store("logincount", "3");
            var vm = new DigitalAccessViewModel();
            Await(vm.LoadData);
            Assert.DoesNotContain(vm.DigitalAccessTools, t => t.IsNew);
            Assert.True(vm.IsWelcomeMessageVisible);

            // With only Outlook stored and logincount 4, the tools not yet stored (Epic and
            // Workday) are flagged as new, and the welcome message is hidden.
            app.Store("DataAccessTools", "Outlook");
            app.Store("logincount", "4");
            Await(vm.LoadData);
            Assert.Equal(new[] { "Epic", "Workday" }, vm.DigitalAccessTools.Where(t => t.IsNew).Select(t => t.Name));
            Assert.False(vm.IsWelcomeMessageVisible);
        }

        [Fact]
        public void Job19_FacilityAccessListsExpandsSendsToMapsAndOpensDetail()
        {
            app.SignIn();
            var screen = app.Run("open FacilityAccess");
            Assert.Contains("Riverside Medical Center, 9205 SW Barnes Rd", screen);
            Assert.Contains("Eastside Clinic", screen);
            Assert.Contains("Main campus.", app.Tap(app.Image(ArrowDown)));

            screen = app.Tap(app.Image("chevronright"));
            Assert.IsType<FacilityAccessDetail>(app.Page);
            Assert.Contains("Primary", screen);
            var printed = AppDriver.Printed(() => app.Tap(app.Image("location_icon")));
            // The location icon sends the full address to maps as a geo:0,0 query and copies it to
            // the clipboard.
            Assert.Contains(">> maps: geo:0,0?q=Riverside Medical Center, 9205 SW Barnes Rd, Portland, OR 97225", printed);
            Assert.Contains(">> clipboard: Riverside Medical Center, 9205 SW Barnes Rd, Portland, OR 97225", printed);
            // An empty Location copies nothing to the clipboard.
            Assert.DoesNotContain(">> clipboard", AppDriver.Printed(() => app.Do(() => new FacilityAccessViewModel().LocationCommand.Execute(new VirtualTracker.Models.Location()))));
            app.Tap(app.Image("back-arrow-white"));
            Assert.IsType<FacilityAccessPage>(app.Page);
        }
    }
}
