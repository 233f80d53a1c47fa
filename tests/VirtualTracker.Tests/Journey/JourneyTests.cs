// The Journey tab (job 9), JourneySteps with a view model (33), StepsList → TasksList (20), the Checklist route (21),
// and the icon, due-date, progress and status-message rules, driven on the phone against the in-process Server.
using System;
using System.Linq;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using SkiaSharp.Views.Forms;
using VirtualTracker.Models;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xunit;
using JourneyPage = VirtualTracker.Views.Journey;

namespace VirtualTracker.Tests.JourneyTab
{
    /// <summary>
    /// Tests the Journey tab, the JourneySteps page, the StepsList-to-TasksList path, the Checklist
    /// route and the icon, due-date, progress and status-message rules. The "App" collection makes
    /// these tests run one at a time with the other tests in that collection, and the class fixture
    /// gives them one ServerFixture. Each test gets its own AppDriver and disposes it. Screen tests
    /// sign in and read the JourneyViewModel from the page's BindingContext. Some of them change
    /// server.Store under its Sync lock and then pull to refresh, so the new value has to come back
    /// from the server. The rule tests build view models directly and call their methods without
    /// driving the screen.
    /// </summary>
    [Collection("App")]
    public class JourneyTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Resource prefix that every asserted icon source starts with; each check appends only the
        /// file name.
        /// </summary>
        private const string Icons = "resource://VirtualTracker.Resources.Icons.";
        private readonly ServerFixture server;
        private readonly AppDriver app;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh AppDriver while
        /// the ServerFixture and its store are shared across the class.
        /// </summary>
        public JourneyTests(ServerFixture server)
        {
            this.server = server;
            app = new AppDriver(server);
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Signs in through the driver and requires the landing page to be the Journey page, so a
        /// test fails here rather than later on a wrong page. The cast throws if the page is bound
        /// to another view model type.
        /// </summary>
        private JourneyViewModel SignIn()
        {
            app.SignIn();
            Assert.IsType<JourneyPage>(app.Page);
            return (JourneyViewModel)app.Page.BindingContext;
        }

        /// <summary>
        /// Finds the first CarouselView in the page tree and swipes left once per count, each swipe
        /// in its own app.Do. A count of zero does nothing. Three swipes from the first step reach
        /// the fourth, which Job9 expects to show "First Day" and "4/4".
        /// </summary>
        private void SwipeSteps(int times)
        {
            var carousel = Host.Descendants(app.Page).OfType<Xamarin.Forms.CarouselView>().First();
            for (var i = 0; i < times; i++)
                app.Do(() => Host.Swipe(carousel, SwipeDirection.Left));
        }

        /// <summary>
        /// Returns the text of each visible Label under root, in tree order. Hidden labels are
        /// dropped, so Job21's Take(5) and its filtered comparison depend on this order.
        /// </summary>
        private string[] Texts(Element root) => Host.Descendants(root).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToArray();

        [Fact]
        public void Job9_JourneyTabShowsStepsTasksFirstDayRefreshesAndOpensInstructions()
        {
            var vm = SignIn();
            var screen = app.ScreenText();
            // The texts are wrapped in quotes so that each must appear as a whole quoted label
            // text in the screen dump, not as part of a longer text.
            foreach (var shown in new[] { "\"Offer Letter\"", "\"1/4\"", "\"Review Offer Letter\"", "\"5 min\"", "\"Culture Guide\"", Icons + "icon-status-icon-warning.svg" })
                Assert.Contains(shown, screen);
            // The expected due label is built from the first task's own DueDate in "MMM d" form,
            // so the check does not depend on the current date; a due date of March 5 must appear
            // as "Due Mar 5".
            Assert.Contains("\"Due " + vm.ChecklistData[0].Tasks[0].DueDate.ToString("MMM d") + "\"", screen);
            Assert.Equal("#00338e", vm.ChecklistData[0].SelectedColor);
            // Primary Facility shows only on the last step, which the swipe below reaches.
            Assert.DoesNotContain("Primary Facility", screen);
            // Checks that the first visible canvas really draws something. The handler looks along
            // pixel row 1 for any pixel that is not fully transparent. Invalidating the surface
            // triggers a paint, so drawn stays false if no paint runs or the row is empty.
            var line = Host.Descendants(app.Page).OfType<SKCanvasView>().First(c => c.IsVisible);
            var drawn = false;
            line.PaintSurface += (s, e) => drawn = Enumerable.Range(0, e.Info.Width).Any(x => e.Surface.Snapshot().PeekPixels().GetPixelColor(x, 1).Alpha > 0);
            app.Do(line.InvalidateSurface);
            Assert.True(drawn);

            // The store is changed only under Store.Sync. This line changes the read time of the
            // second task of the first step, and the refresh below must show the new value.
            lock (server.Store.Sync)
                server.Store.Root["Journey"]["Steps"][0]["Tasks"][1]["ReadTime"] = "12 min";
            app.Do(() => Host.Refresh(Host.Descendants(app.Page).OfType<RefreshView>().First()));
            Assert.Contains("\"12 min\"", app.ScreenText());

            SwipeSteps(3);
            screen = app.ScreenText();
            foreach (var shown in new[] { "\"First Day\"", "\"4/4\"", "\"Review First Day Schedule\"", "\"Estimated Start Date\"", "\"Primary Facility\"", "\"Riverside Medical Center\"" })
                Assert.Contains(shown, screen);
            // After three swipes the selected colour has moved from the first stage to the fourth.
            Assert.Equal("#ffffff", vm.ChecklistData[0].SelectedColor);
            Assert.Equal("#00338e", vm.ChecklistData[3].SelectedColor);
            // Running the selection command with a null argument leaves the fourth stage selected.
            app.Do(() => vm.SelectedStageChangedCommand.Execute(null));
            Assert.Equal("#00338e", vm.ChecklistData[3].SelectedColor);
            lock (server.Store.Sync)
                server.Store.Root["Journey"]["Steps"][3]["Tasks"][0]["ReadTime"] = "7 min";
            app.Do(() => Host.Refresh(Host.Descendants(app.Page).OfType<RefreshView>().First()));
            Assert.Contains("\"7 min\"", app.ScreenText());

            // Tapping a task opens InstructionsDetail and records that task as the current one.
            app.Tap("Review First Day Schedule");
            Assert.Equal("InstructionsDetail", app.Page.GetType().Name);
            Assert.Equal("Review First Day Schedule", Helpers.AppUtilities.CurrentTask.Name);
        }

        [Fact]
        public void Job9_FirstStepCompletedShowsPopupAndAddsNotification()
        {
            var vm = SignIn();
            app.Do(() =>
            {
                vm.ChecklistData.Add(new ChecklistStage { StepName = "Later" });
                MessagingCenter.Send("Onboardme", "statusChanged", 101L);
            });
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            app.Do(() => MessagingCenter.Send("Onboardme", "statusChanged", 102L));
            Assert.Equal(Icons + "icon-status-icon-complete.svg", vm.JourneyTasks.First().Icon);
            var popup = Assert.IsType<FirstTaskComplete>(PopupNavigation.Instance.PopupStack.Last());
            Assert.Contains(Resources.Labels.FirstStepCompleteText, Texts(popup));
            // Reads the notifications over plain HTTP, using the candidate and requisition numbers
            // that sign-in stores (see Job4 in StartTests).
            var notifications = new HttpClient().GetStringAsync(server.Url + "notifications/candidate/C100234/requisition/R55012").Result;
            Assert.Contains("Congratulations! You have completed Step 1: Offer Letter", notifications);
            Assert.True((bool)server.Store.Candidate["IsFirstStepCompleted"]);
            app.Run("answer Continue");
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void Job9_StatusMessagesUpdateTaskIcons()
        {
            // Background Check is on the second step, so one swipe brings it into the task list.
            var vm = SignIn();
            SwipeSteps(1);
            var task = vm.JourneyTasks.First(t => t.Name == "Background Check");
            // The same message name that completes a task in the popup test sets this task to
            // Verifying, with the loading icon.
            app.Do(() => MessagingCenter.Send("Onboardme", "statusChanged", task.Id));
            Assert.Equal("Verifying", task.Status);
            Assert.Equal(Icons + "icon-status-icon-loading.svg", task.Icon);
            app.Do(() => MessagingCenter.Send("Onboardme", "statusChangedToOpen", task.Id));
            Assert.Equal("Open", task.Status);
            // The open icon is checked on the matching ChecklistTask of the second stage, so the
            // status change must reach the stage data as well as JourneyTasks.
            Assert.Equal(Icons + "task-status-empty-icon.svg", vm.ChecklistData[1].Tasks.First(t => t.TaskId == task.Id).TaskIcon);
        }

        [Fact]
        public void IconAndDueDateRules()
        {
            // A bare view model with no app or server, used only for its pure rules.
            var vm = new JourneyViewModel();
            var now = DateTimeOffset.Now;
            // Open tasks due ten days out get the empty icon. Open tasks due in two days or
            // already overdue get the warning icon. Locked and Complete keep their own icons even
            // when overdue, and Verifying gets the loading icon.
            Assert.Equal(Icons + "task-status-empty-icon.svg", vm.GetTaskIconSource("Open", now.AddDays(10), "x"));
            Assert.Equal(Icons + "icon-status-icon-warning.svg", vm.GetTaskIconSource("Open", now.AddDays(2), "x"));
            Assert.Equal(Icons + "icon-status-icon-warning.svg", vm.GetTaskIconSource("Open", now.AddDays(-1), "x"));
            Assert.Equal(Icons + "task-status-locked-icon.svg", vm.GetTaskIconSource("Locked", now.AddDays(-1), "x"));
            Assert.Equal(Icons + "icon-status-icon-complete.svg", vm.GetTaskIconSource("Complete", now.AddDays(-1), "x"));
            Assert.Equal(Icons + "icon-status-icon-loading.svg", vm.GetTaskIconSource("Verifying", now, "x"));
            // The due-soon window ends between two and three days ahead. A default (unset) date
            // does not count as due.
            Assert.False(vm.ValidateDueDate(now.AddDays(3), "x", "Open"));
            Assert.True(vm.ValidateDueDate(now.AddDays(2), "x", "Open"));
            Assert.False(vm.ValidateDueDate(default(DateTimeOffset), "x", "Open"));
        }

        [Fact]
        public void StepsListProgressAndIconRules()
        {
            var vm = new StepsListViewModel();
            // Builds a stage from a status and (status, days) task pairs, with each due date set
            // that many days from now. A negative count such as -1 makes the task overdue.
            ChecklistStage Stage(string status, params (string Status, int Days)[] tasks) => new ChecklistStage
            {
                StepName = "Step",
                Status = status,
                Tasks = new System.Collections.ObjectModel.ObservableCollection<ChecklistTask>(
                    tasks.Select(t => new ChecklistTask { Status = t.Status, DueDate = DateTimeOffset.Now.AddDays(t.Days) }))
            };
            // Each case gives a stage, its expected progress text and its expected icon. One
            // complete task out of three gives "1/3 Completed". An overdue open task switches the
            // icon to the alert icon but keeps the count text. A verifying task replaces the count
            // with "Verifying".
            var cases = new[]
            {
                (Stage("Locked", ("Locked", 9)), "Locked", StepsListViewModel.IconLocked),
                (Stage("Open", ("Complete", 9), ("Open", 9), ("Open", 9)), "1/3 Completed", StepsListViewModel.IconOpen),
                (Stage("Complete", ("Complete", 9)), "Completed", StepsListViewModel.IconCompleted),
                (Stage("Open", ("Complete", 9), ("Open", -1)), "1/2 Completed", StepsListViewModel.IconAlert),
                (Stage("Open", ("Complete", 9), ("Verifying", 9)), "Verifying", StepsListViewModel.IconVerifing),
            };
            foreach (var (stage, progress, icon) in cases)
            {
                // SetStepProgress writes ProgressStatus and StepIcon onto the stage it is given,
                // and one view model serves all five cases.
                vm.SetStepProgress(stage);
                Assert.Equal(progress, stage.ProgressStatus);
                Assert.Equal(icon, stage.StepIcon);
            }
        }

        [Fact]
        public void Job20_ShellOpensJourneyAndStepsListLeadsToTasksList()
        {
            SignIn();
            var shell = (Shell)Application.Current.MainPage;
            // The Shell is walked through its current item, section and content, and the content
            // must be the Journey page.
            Assert.IsType<JourneyPage>(shell.CurrentItem.CurrentItem.CurrentItem.Content);
            app.Do(() => shell.Navigation.PushAsync(new StepsList()));
            Assert.IsType<StepsList>(app.Page);
            // None of the two tasks of the first listed step is complete yet.
            Assert.Contains("0/2 Completed", app.ScreenText());
            app.Tap("Screening");
            Assert.IsType<TasksList>(app.Page);
            Assert.Contains("Drug Screening", Texts(app.Page));
        }

        [Fact]
        public void Job21_ChecklistRouteShowsStagesAndSelectedStageTasks()
        {
            SignIn();
            // The Checklist route shows stage and task names without spaces.
            app.Do(() => Shell.Current.GoToAsync("Checklist"));
            Assert.IsType<Checklist>(app.Page);
            var texts = Texts(app.Page);
            // The first five visible labels must be the stage names in this order.
            Assert.Equal(new[] { "OfferLetter", "Screening", "Credentialing", "Access", "Orientation" }, texts.Take(5));
            Assert.Contains("ReviewOrderAndCompensation", texts);
            app.Tap("Screening");
            texts = Texts(app.Page);
            // && binds tighter than ||, so this keeps labels ending in "Check", plus labels ending
            // in "Screening" other than the stage label "Screening" itself. Labels from the first
            // stage must be gone after the tap.
            Assert.Equal(new[] { "BackgroundCheck", "DrugScreening", "HealthScreening" }, texts.Where(t => t.EndsWith("Check") || t.EndsWith("Screening") && t != "Screening"));
            Assert.DoesNotContain("ReviewOrderAndCompensation", texts);
        }

        [Fact]
        public void Job33_JourneyStepsNeedsARaceIdAndSetsItsStepsTemplate()
        {
            SignIn();
            app.Do(() =>
            {
                // A view model without a RaceId makes the constructor throw an Exception whose
                // message mentions the race id. With a RaceId the page builds, and its step
                // template starts with a Frame that has no shadow.
                var error = Assert.Throws<Exception>(() => new JourneySteps(new JourneyViewModel()));
                Assert.Contains("race id", error.Message);
                var page = new JourneySteps(new JourneyViewModel { RaceId = "R55012" });
                var step = (Grid)Host.Descendants(page).OfType<Xamarin.Forms.CarouselView>().First().ItemTemplate.CreateContent();
                Assert.False(((Frame)step.Children[0]).HasShadow);
                // The parameterless constructor is the one pushed and then checked on screen.
                Shell.Current.Navigation.PushAsync(new JourneySteps());
            });
            Assert.IsType<JourneySteps>(app.Page);
            var screen = app.ScreenText();
            foreach (var shown in new[] { "\"Offer Letter\"", "\"1/4\"", "\"Review Offer Letter\"", "\"5 min\"" })
                Assert.Contains(shown, screen);
            // After the selection command runs, the first step's task is still shown.
            app.Do(() => ((JourneyStepsViewModel)app.Page.BindingContext).SelectedStageChangedCommand.Execute(null));
            Assert.Contains("\"Review Offer Letter\"", app.ScreenText());
        }
    }
}
