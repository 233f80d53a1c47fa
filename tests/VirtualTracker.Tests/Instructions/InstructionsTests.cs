// Task instructions (InstructionsDetail, ScreeningDetail), attachments, links, the health-screening map and the variants
// (jobs 10-13, 27-32, 35), driven on the phone against the in-process Server.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using VirtualTracker.API.Model;
using VirtualTracker.API.Responses;
using VirtualTracker.Controls;
using VirtualTracker.Helpers;
using VirtualTracker.Interfaces;
using VirtualTracker.Models;
using VirtualTracker.Server;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xunit;

namespace VirtualTracker.Tests.Instructions
{
    /// <summary>
    /// Tests in this collection run one after another. They share static state: the Forms host,
    /// Shell.Current, MessagingCenter and the process environment variables.
    /// </summary>
    [Collection("App")]
    public class InstructionsTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// xUnit creates one ServerFixture for the whole class, so data changed by one test is
        /// still there for the next.
        /// </summary>
        private readonly ServerFixture server;
        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own AppDriver with a fresh
        /// data folder.
        /// </summary>
        private readonly AppDriver app;

        public InstructionsTests(ServerFixture server)
        {
            this.server = server;
            app = new AppDriver(server);
        }

        /// <summary>
        /// Deletes the test's data folder and resets network access and the store version for the
        /// next test.
        /// </summary>
        public void Dispose() => app.Dispose();

        // The Journey tab's task → InstructionsDetail (the app's own opener).
        private string OpenInstructions(string taskName, bool secondStep = false)
        {
            // Stored before Launch so the app reads it at start, as SignIn does when the
            // walkthrough has been seen.
            app.Store("logincount", "1");
            // Launch restarts the app each time. The sign-in tap is taken only when the first
            // screen offers it.
            if (app.Launch().Contains("Sign in"))
                app.Tap("Sign in");
            // Moves the first CarouselView to its second item, so that step's tasks are on screen
            // and can be tapped by name.
            if (secondStep)
                app.Do(() => Host.Descendants(app.Page).OfType<Xamarin.Forms.CarouselView>().First().Position = 1);
            return app.Tap(taskName);
        }

        // The same task on ScreeningDetail, through its route (`open ScreeningDetail` on the phone).
        private string OpenScreening(string taskName, bool secondStep = false)
        {
            // ScreeningDetail is pushed on top of the InstructionsDetail opened for this task, so
            // it shows the same task.
            OpenInstructions(taskName, secondStep);
            return app.Do(() => Shell.Current.GoToAsync("ScreeningDetail"));
        }

        /// <summary>
        /// Walks steps, then tasks, then instructions, under the store's lock because the server
        /// changes this data on its own threads. First throws if no instruction has the id.
        /// </summary>
        private string ServerStatus(long instructionId)
        {
            lock (server.Store.Sync)
                return (string)server.Store.Steps.SelectMany(server.Store.Tasks).SelectMany(server.Store.Instructions)
                    .First(i => DataStore.Id(i, "InstructionId") == instructionId)["Status"];
        }

        /// <summary>
        /// Only checkboxes bound to a TaskInstruction can match. The as-cast gives null for others,
        /// and the comparison is then false.
        /// </summary>
        private CheckBox Box(long instructionId) => Host.Descendants(app.Page).OfType<CheckBox>()
            .First(c => (c.BindingContext as TaskInstruction)?.InstructionId == instructionId);

        /// <summary>
        /// With no filter, the first element of type T on the page is returned.
        /// </summary>
        private T Shown<T>(Func<T, bool> match = null) where T : Element =>
            Host.Descendants(app.Page).OfType<T>().First(e => match == null || match(e));

        private Span Link(string text) => Host.Descendants(app.Page).OfType<Span>().First(x => x.Text == text);

        /// <summary>
        /// Returns the text between the first brackets on the first screen line holding both the
        /// text and "[". For a line "SwipeView [4]" it returns "4", the number the phone's swipe
        /// and tap commands take.
        /// </summary>
        private static string Number(string screen, string text) =>
            screen.Split('\n').First(l => l.Contains(text) && l.Contains("[")).Split('[')[1].Split(']')[0];

        [Fact]
        public void Job10_InstructionsShowTaskAndCheckingPutsStatusWithFirstTaskPopup()
        {
            // Tapping the task on the Journey tab opens its InstructionsDetail. The returned
            // screen text is checked for title, due date, description and info icon.
            var screen = OpenInstructions("Review Offer Letter");
            Assert.IsType<InstructionsDetail>(app.Page);
            Assert.Contains("\"Review Offer Letter\"", screen);
            Assert.Contains("Due on Dec", screen);
            Assert.Contains("\"Read your offer letter and the benefits overview.\"", screen);
            Assert.Contains("info_icon.svg", screen);

            // The checkbox tap reaches the server, which marks instruction 1001 Complete. The same
            // tap makes the app show the first-task popup and record a notification with that
            // message.
            screen = app.Tap(Box(1001));
            Assert.Equal("Complete", ServerStatus(1001));
            Assert.Contains("Congratulations! You have completed your first task.", screen);
            lock (server.Store.Sync)
                Assert.Contains(server.Store.Notifications, n => (string)n["NotificationMessage"] == "Congratulations! You have completed your first task.");
            // Closes the popup so the next tap reaches the checkbox under it.
            app.Tap("Continue");

            // A second tap unchecks the box and puts the status back to Open.
            app.Tap(Box(1001));
            Assert.Equal("Open", ServerStatus(1001));
        }

        [Fact]
        public void Job10_DueDateWarningClosesBySwipeOrTap()
        {
            OpenInstructions("Review Offer Letter");
            // The due-date warning is shown when the page opens.
            Assert.True(((StackLayout)app.Page.FindByName("warningAlert")).IsVisible);
            // The SwipeView's screen number is read from the screen text, because the swipe
            // command takes a number.
            app.Run("swipe " + Number(app.ScreenText(), "SwipeView"));
            Assert.DoesNotContain("is approaching", app.ScreenText());

            // Relaunching the app shows the warning again, so the second way of closing it, a tap,
            // can be checked.
            OpenInstructions("Review Offer Letter");
            Assert.Contains("is approaching", app.ScreenText());
            var screen = app.Tap((StackLayout)app.Page.FindByName("warningAlert"));
            Assert.DoesNotContain("is approaching", screen);
        }

        [Fact]
        public void Job11_AttachmentOpensPdfOrImageViewer()
        {
            // A PDF attachment opens PDFViewer titled with the file name. The viewer's Uri is the
            // server's file URL, and its Type is the extension.
            OpenInstructions("Review Offer Letter");
            app.Tap(Link("Offer Letter.pdf"));
            var pdf = Assert.IsType<PDFViewer>(app.Page);
            Assert.Equal("Offer Letter.pdf", pdf.Title);
            Assert.Equal(server.Url + "files/offer-letter.pdf", Shown<PDFView>().Uri);
            Assert.Equal(".pdf", Shown<PDFView>().Type);

            // An image attachment on another task opens ImageViewer instead.
            OpenInstructions("Culture Guide");
            app.Tap(Link("Welcome.png"));
            var image = Assert.IsType<ImageViewer>(app.Page);
            Assert.Equal("Welcome.png", image.Title);
            Assert.Contains("files/welcome.png", Shown<Image>().Source.ToString());
        }

        [Fact]
        public void Job12_32_TitleAndDescriptionLinksOpenInAppBrowser()
        {
            OpenInstructions("Review Offer Letter");
            var screen = "";
            // The link tap is run inside Printed, so the URLViewed event the app logs can be
            // checked.
            var log = AppDriver.Printed(() => screen = app.Tap(Link("Review the benefits overview")));
            Assert.Contains("Action=URLViewed", log);
            Assert.IsType<InAppBrowser>(app.Page);
            var browser = (InAppBrowserViewModel)app.Page.BindingContext;
            // The in-app browser's view model holds the link's URL and its text as the title.
            Assert.Equal(server.Url + "pages/benefits", browser.URl);
            Assert.Equal("Review the benefits overview", browser.Title);
            Assert.Contains("url=" + server.Url + "pages/benefits", screen);
            // Going back from the browser logs an ExitURL event.
            Assert.Contains("Action=ExitURL", AppDriver.Printed(() => app.Tap("<-")));

            // The page is kept so its handler and command can be called after navigating away.
            OpenInstructions("Culture Guide");
            var detail = app.Page;
            // This description link's text is the URL itself.
            app.Tap(Link(server.Url + "pages/culture-guide"));
            browser = (InAppBrowserViewModel)app.Page.BindingContext;
            Assert.Equal(server.Url + "pages/culture-guide", browser.URl);

            // A span whose binding context is a URL string is passed straight to the page's
            // private handler. The output shows it went to the phone's browser service.
            var title = new Span { BindingContext = "http://example.invalid/title" };
            var output = AppDriver.Printed(() => typeof(InstructionsDetail).GetMethod("TapGestureRecognizer_LinkToUrl", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(detail, new object[] { title, EventArgs.Empty }));
            Assert.Contains(">> browser: http://example.invalid/title", output);

            // An empty link is reported, not thrown from the command.
            Assert.Contains("View Link", AppDriver.Printed(() => app.Do(() => ((InstructionsDetailViewModel)detail.BindingContext).LinkClickCommand.Execute(""))));
        }

        [Fact]
        public void Job13_HealthScreeningShowsAddressPinAndAppointment()
        {
            // Health Screening sits on the second journey step, so the carousel is moved first.
            var screen = OpenInstructions("Health Screening", secondStep: true);
            Assert.IsType<InstructionsDetail>(app.Page);
            Assert.Contains("1801 Lind Ave SW, Renton, WA 98057", screen);
            Assert.Contains("\"9:00 AM\"", screen);
            // The map shows a single pin labelled with the address. Its latitude is compared
            // rounded to 3 decimals (47.442).
            var pin = Shown<BindableMap>().Pins.Single();
            Assert.Equal("1801 Lind Ave SW, Renton, WA 98057", pin.Label);
            Assert.Equal(47.4419, pin.Position.Latitude, 3);
        }

        [Fact]
        public void Job27_ChosenControllersAreSentAndTheSdkProgressFollowed()
        {
            OpenInstructions("Review Offer Letter");
            var detail = (InstructionsDetail)app.Page;
            // A tracker with two controllers is offered through ShowControllers on the page.
            var tracker = new TrackersResponse.Tracker { Id = 1, Name = "Wristband", Controllers = { "Left", "Right" } };
            app.Do(() => detail.ShowControllers(new TrackerTarget { PluginName = "sdk", Details = tracker }));
            // Submitting with no controller checked gives a validation message instead of sending.
            Assert.Contains("Choose at least one controller.", app.Tap("Submit"));

            // Last is used because the "Right" box is found by its string binding context.
            app.Tap(Host.Descendants(detail).OfType<CheckBox>().Last(c => c.BindingContext as string == "Right"));
            var screen = app.Tap("Submit");
            // The move to TrackersPage may not be on the first screen returned, so the screen is
            // read again.
            if (!screen.Contains("== TrackersPage"))
                screen = app.ScreenText();
            Assert.Contains("== TrackersPage", screen);
            Assert.Contains("Wristband: Left, Right", screen);
            // The SDK progress is read only when the registered ISDKService is SDKService. Any
            // other service yields 0, and the assertion fails.
            Assert.Equal(12, DependencyService.Get<VirtualTracker.Dependencies.Interfaces.ISDKService>() is VirtualTracker.Dependencies.SDKService sdk ? sdk.LastUpdate.Progress : 0);
            lock (server.Store.Sync)
                Assert.Equal("[2]", server.Store.Root["Trackers"][0]["ChosenControllers"].ToJsonString());
        }

        [Fact]
        public void Job28_InstructionPropertiesFillTheLists()
        {
            OpenInstructions("Review Offer Letter");
            // An instruction built in code, with a null among its properties, is shown on a new
            // InstructionsDetail.
            var instruction = new VirtualTrackerShared.DataContracts.InstructionSetUp.Instruction
            {
                Title = "Scanner",
                Properties = { new VirtualTrackerShared.DataContracts.InstructionSetUp.InstructionProperty { Name = "Port", Value = "3" },
                    new VirtualTrackerShared.DataContracts.InstructionSetUp.InstructionProperty { Name = "Speed", Operator = ">", Value = "10" }, null }
            };
            var screen = app.Do(() => Shell.Current.Navigation.PushAsync(new InstructionsDetail(instruction)));
            // Carriage returns are removed so the "Port" label text, ending its line, matches on
            // any line-ending style.
            Assert.Contains("\"Port\"\n", screen.Replace("\r", ""));
            Assert.Contains("\">\"", screen);
        }

        [Fact]
        public void Job29_ScreeningInstructionCheckMarksSubmissionAndParagraphIsSent()
        {
            OpenInstructions("Review Offer Letter");
            var detail = (InstructionsDetail)app.Page;
            // The instruction is added to the current submission so its status can be read back by
            // Id after the tap.
            var instruction = new ScreeningInstructionResponse { Id = 7, Title = "No fever in the last 3 days" };
            CandidateSubmission.Current.ScreeningInstructions.Add(instruction);
            var selector = (InstructionDataTemplateSelector)detail.Resources["instructionDataTemplateSelector"];
            // The template the page's own selector picks for this instruction is built and bound
            // by hand.
            var view = (View)selector.SelectTemplate(instruction, null).CreateContent();
            view.BindingContext = instruction;
            // Added on the main thread, inside the first StackLayout that has a bindable items
            // source.
            app.Do(() => Host.Descendants(detail).OfType<StackLayout>().First(s => BindableLayout.GetItemsSource(s) != null).Children.Add(view));
            app.Tap(Host.Descendants(view).OfType<CheckBox>().First());
            // Checking the box sets the submission's status to 1.
            Assert.Equal(1, CandidateSubmission.Current.ScreeningInstructions.Single(i => i.Id == 7).Status);

            INavigationItem shown = null;
            // A subscription catches the item the page sends when a paragraph instruction is
            // tapped.
            MessagingCenter.Subscribe<INavigation, INavigationItem>(this, "DisplayParagraph", (sender, item) => shown = item);
            var paragraph = new ScreeningInstructionResponse { Id = 8, TextBlockPayload = "Stay home if you feel unwell." };
            // The handler gets a Frame, holding a StackLayout with a CheckBox, as its sender.
            var frame = new Frame { BindingContext = paragraph, Content = new StackLayout { Children = { new CheckBox() } } };
            app.Do(() => typeof(InstructionsDetail).GetMethod("InstructionTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(detail, new object[] { frame, EventArgs.Empty }));
            // An instruction with a text block is sent as the paragraph to display.
            Assert.Same(paragraph, shown);
            var untapped = new ScreeningInstructionResponse { Id = 9 };
            CandidateSubmission.Current.ScreeningInstructions.Add(untapped);
            // An instruction with no text block is marked with status 1 instead.
            frame = new Frame { BindingContext = untapped, Content = new StackLayout { Children = { new CheckBox() } } };
            app.Do(() => typeof(InstructionsDetail).GetMethod("InstructionTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(detail, new object[] { frame, EventArgs.Empty }));
            Assert.Equal(1, CandidateSubmission.Current.ScreeningInstructions.Single(i => i.Id == 9).Status);
            // Removed so later tests' pages do not call into this test.
            MessagingCenter.Unsubscribe<INavigation, INavigationItem>(this, "DisplayParagraph");
        }

        [Fact]
        public void Job30_InstructionStepCheckSetsStatusTimeAndShowsCandidate()
        {
            OpenInstructions("Review Offer Letter");
            var detail = (InstructionsDetail)app.Page;
            // An InstructionStep is made, rather than a TaskInstruction, so the selector gives it
            // the form template.
            var step = new InstructionStep { InstructionId = 9001, Title = "Sign the form", Status = "Open", InstructionType = "Checkbox" };
            var refreshed = false;
            MessagingCenter.Subscribe<InstructionsDetail>(this, "RefreshInstructions", _ => refreshed = true);
            var selector = (InstructionDataTemplateSelector)detail.Resources["instructionDataTemplateSelector"];
            var view = (View)selector.SelectTemplate(step, null).CreateContent();
            view.BindingContext = step;
            var box = Host.Descendants(view).OfType<CheckBox>().First();
            // The view is added and the tracker section is made visible on the main thread, so the
            // tap reaches the box.
            app.Do(() =>
            {
                ((StackLayout)detail.FindByName("_stackLayout")).Children.Add(view);
                ((View)detail.FindByName("TrackerSection")).IsVisible = true;
            });
            app.Tap(box);
            // The tap sets Complete and stamps UpdateTime with the current time, checked within a
            // minute.
            Assert.Equal("Complete", step.Status);
            Assert.True(DateTimeOffset.Now - step.UpdateTime < TimeSpan.FromMinutes(1));
            // The page also sends RefreshInstructions, and the candidate's first name is shown in
            // the view.
            Assert.True(refreshed);
            Assert.Contains(Host.Descendants(view).OfType<Label>(), l => l.Text == AppUtilities.Candidate.FirstName);
            MessagingCenter.Unsubscribe<InstructionsDetail>(this, "RefreshInstructions");
        }

        [Fact]
        public void Job31_QueryLoadsInstructionsAndShowsFileAndLinkSections()
        {
            OpenInstructions("Review Offer Letter");
            // The route is registered here so GoToAsync can resolve the page by name.
            Routing.RegisterRoute(nameof(InstructionsDetail), typeof(InstructionsDetail));
            // With taskId=102 in the query, the page loads that task's instructions itself, not
            // through a tap.
            app.Do(() => Shell.Current.GoToAsync("InstructionsDetail?taskId=102"));
            var screen = app.ScreenText();
            Assert.Contains("\"Culture Guide\"", screen);
            Assert.Contains("\"ATTACHMENTS\"", screen);
            Assert.Contains("\"LINKS\"", screen);
            // Task 102 has attachments and links, so both section headers are shown with its
            // content.
            Assert.Contains("\"Compassion\"", screen);
        }

        [Fact]
        public void Job35_ScreeningDetailChecksOpensMapsAndTracksLeaving()
        {
            var screen = OpenScreening("Background Check", secondStep: true);
            Assert.IsType<ScreeningDetail>(app.Page);
            Assert.Contains("\"Submit the authorization form\"", screen);
            long completedTask = 0;
            // The statusChanged message carries a task id, caught while the box is checked.
            MessagingCenter.Subscribe<string, long>(this, "statusChanged", (sender, id) => completedTask = id);
            app.Tap(Box(2001));
            // Unsubscribed before the second tap so the uncheck does not change the caught id.
            MessagingCenter.Unsubscribe<string, long>(this, "statusChanged");
            Assert.Equal("Complete", ServerStatus(2001));
            // Instruction 2001 belongs to task 201, and that id is what the message carries.
            Assert.Equal(201, completedTask);
            app.Tap(Box(2001));
            Assert.Equal("Open", ServerStatus(2001));

            // Another task opened the same way shows its own content.
            Assert.Contains("\"Compassion\"", OpenScreening("Culture Guide"));

            OpenScreening("Health Screening", secondStep: true);
            // Open map hands the phone's launcher a maps URL with only a destination address
            // (daddr), never a start (saddr).
            var output = AppDriver.Printed(() => app.Tap("Open map"));
            Assert.Contains(">> launcher: http://maps.google.com/?daddr=1801", output);
            Assert.DoesNotContain("saddr", output);
            var log = AppDriver.Printed(() => app.Tap("<-"));
            Assert.IsNotType<ScreeningDetail>(app.Page);
            // Leaving ScreeningDetail logs an ExitScreen event with the task's id and name.
            Assert.Contains("event TaskInstructions {TaskId=202, TaskName=Health Screening, Action=ExitScreen}", log);
        }

        [Fact]
        public void Rules_StatusConverterTemplateChoiceAndAttachmentKind()
        {
            var converter = new InstructionStatusConverter();
            // "Complete" converts to checked. A parameter such as "Inprogress" also gives true,
            // here for "Open".
            Assert.Equal(true, converter.Convert("Complete", typeof(bool), null, null));
            Assert.Equal(true, converter.Convert("Open", typeof(bool), "Inprogress", null));
            // Back-conversion depends on the target type: false to string gives "Open", and true
            // to int gives 1.
            Assert.Equal("Open", converter.ConvertBack(false, typeof(string), null, null));
            Assert.Equal(1, converter.ConvertBack(true, typeof(int), null, null));

            var selector = new InstructionDataTemplateSelector
            {
                InstructionCheckboxTemplate = new DataTemplate(), InstructionCheckboxWithMapTemplate = new DataTemplate(),
                InstructionCheckboxWithFormTemplate = new DataTemplate(), InstructionInformationTemplate = new DataTemplate(),
                InstructionLockTemplate = new DataTemplate(), InstructionContentTemplate = new DataTemplate()
            };
            // Each type picks its own template. A Checkbox titled "Complete Health Screening" gets
            // the map template.
            Assert.Same(selector.InstructionLockTemplate, selector.SelectTemplate(new TaskInstruction { InstructionType = "Locked" }, null));
            Assert.Same(selector.InstructionInformationTemplate, selector.SelectTemplate(new TaskInstruction { InstructionType = "Information" }, null));
            Assert.Same(selector.InstructionContentTemplate, selector.SelectTemplate(new TaskInstruction { InstructionType = "Content" }, null));
            Assert.Same(selector.InstructionCheckboxWithMapTemplate, selector.SelectTemplate(new TaskInstruction { InstructionType = "Checkbox", Title = "Complete Health Screening" }, null));
            // An InstructionStep of type Checkbox gets the form template, while a TaskInstruction
            // of type Link falls to the plain checkbox template.
            Assert.Same(selector.InstructionCheckboxWithFormTemplate, selector.SelectTemplate(new InstructionStep { InstructionType = "Checkbox" }, null));
            Assert.Same(selector.InstructionCheckboxTemplate, selector.SelectTemplate(new TaskInstruction { InstructionType = "Link" }, null));

            // 1536 bytes / 1024 = 1.5, shown with the KB unit.
            Assert.Equal("1.5 KB", Attachment.ToSize(1536));
        }
    }
}
