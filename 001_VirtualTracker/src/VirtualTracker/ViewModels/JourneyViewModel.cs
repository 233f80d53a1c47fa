/*
 * Drives the candidate journey screen. LoadJourneyData or RefreshCommand fetch the journey for the
 * candidate and requisition numbers kept in local storage, sort its steps, store them in
 * ChecklistData and render the remembered stage. Rendering turns that stage's ChecklistTask
 * records into JourneyTask items with icons and formatted due dates, and turns their instructions
 * into TaskInstruction items. Stage taps go through SelectedStageChangedCommand, which re-renders
 * the stage and moves the highlight colours, while task taps push the instructions page at most
 * once per load. The selected stage index, current step and task, candidate and hiring manager are
 * shared through static AppUtilities members, and MessagingCenter subscriptions keep task statuses
 * in step with changes made elsewhere.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using VirtualTracker.Views;
using TaskStatus = VirtualTracker.Enums.TaskStatus;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace VirtualTracker.ViewModels
{
    public class JourneyViewModel : BaseViewModel
    {

        #region PrivateVariables
        /// <summary>
        /// Created on first read of CheckListClickedCommand and reused after that.
        /// </summary>
        ICommand _CheckListClickedCommand;

        bool _IsOfferLetterMore;
        string _Description;
        int _selectedIndex;
        HiringManager _hiringManager;
        /// <summary>
        /// _isDueDateExpired backs isDueDateExpired and is not written anywhere in this class.
        /// _isFirstDayStepSelected is set by the stage-changed command.
        /// </summary>
        bool _isDueDateExpired, _isFirstDayStepSelected;
        ObservableCollection<ChecklistStage> _checklistData;
        bool _hasCheckList;
        INavigation navigation;
        bool isRefreshing;
        #endregion

        #region Constructors
        public JourneyViewModel()
        {
            // Handles a stage selection, whether from the view or from LoadData. It re-renders the
            // stage's tasks when needed, then always highlights the stage, shows its description
            // and records a telemetry event with the step id and name.
            SelectedStageChangedCommand = new Command<ChecklistStage>((item) =>
            {
                // IndexOf is the stage's position in ChecklistData, or -1 if it is not in the
                // list. RenderJourneyTasks clamps -1 to 0.
                var index = ChecklistData.IndexOf(item);
                if (item != null)
                {
                    // Re-rendering is skipped only when the tapped stage is already the stored
                    // selection and is also the first-day step. For example, with a stored index
                    // of 2 and the stage at index 2 named FirstDayStep, only the highlight,
                    // description and telemetry are refreshed.
                    if (AppUtilities.SelectedStageIndex != index || !item.StepName.Equals(Labels.FirstDayStep))
                    {
                        RenderJourneyTasks(index, item);                        

                        // The first stage is always marked available when it is selected, and it
                        // is the only stage that sets IsOfferLetterMore.
                        if (index == 0)
                        {
                            IsOfferLetterMore = true;
                            item.IsAvailable = true;
                        }
                        else
                            IsOfferLetterMore = false;

                        if (item.StepName.Equals(Labels.FirstDayStep, System.StringComparison.OrdinalIgnoreCase))
                            IsFirstDayStepSelected = true;
                        else
                            IsFirstDayStepSelected = false;

                        // The old highlight is cleared before the new one is set.
                        // ResetSelectedColor takes the first stage with the highlight colour, so
                        // if the new stage were coloured first and sat earlier in the list, its
                        // own highlight would be cleared instead.
                        ResetSelectedColor();
                    }
                    // This blue/white pair is the marker ResetSelectedColor searches for, so both
                    // places must use the same colour value.
                    item.SelectedColor = "#00338e";
                    item.TextColor = "#ffffff";
                    Description = item.Description;

                    item.IsLineVisible = true;

                    // A fresh dictionary is built on each selection, so the keys StepId and
                    // StepName never collide.
                    Dictionary<string, string> stageClickEvents = new Dictionary<string, string>();
                    stageClickEvents.Add("StepId", item.StepId.ToString());
                    stageClickEvents.Add("StepName", item.StepName);
                    TrackEvent(TelemetryEventName.Step, TelemetryAction.StepTasksViewed,stageClickEvents);
                }
            });
        }

        /// <summary>
        /// Builds the task list for one stage and makes that stage the current selection, both in
        /// this view model and in AppUtilities.SelectedStageIndex. A null stage does nothing at
        /// all.
        /// </summary>
        public void RenderJourneyTasks(int selectedStageIndex, ChecklistStage stage)
        {
            if (stage != null)
            {
                // A negative index, such as -1 from IndexOf or from an unset stored selection,
                // falls back to the first stage.
                selectedStageIndex = selectedStageIndex < 0 ? 0 : selectedStageIndex;
                // Index is a one-based position label. Index 2 in a list of 5 stages becomes
                // "3/5".
                stage.Index = string.Format("{0}/{1}", selectedStageIndex + 1, ChecklistData.Count);
                // The stage id and tasks are read from ChecklistData at the index, not from the
                // stage argument. The argument only receives the Index label and the step icon.
                SelectedChecklistStageId = ChecklistData[selectedStageIndex].StageId;
                // A stage with null Tasks yields null here, which BindTasksToJourney turns into an
                // empty list.
                var tasks = ChecklistData[selectedStageIndex].Tasks?.OrderBy(x => x.SortOrder);
                JourneyTasks = BindTasksToJourney(tasks);
                SelectedIndex = selectedStageIndex;
                // Stored statically so that LoadData can return to the same stage after a reload
                // or refresh.
                AppUtilities.SelectedStageIndex = selectedStageIndex;
                stage.StepIcon = stage.GetStepIconSource(stage.Status);
            }
        }

        /// <summary>
        /// Maps each ChecklistTask to a JourneyTask in the order given, which is SortOrder when
        /// called from RenderJourneyTasks. Null input gives an empty list, not null.
        /// </summary>
        private IEnumerable<JourneyTask> BindTasksToJourney(IEnumerable<ChecklistTask> tasks)
        {
            List<JourneyTask> journeyTaskList = new List<JourneyTask>();
            if (tasks != null)
            {
                foreach (var task in tasks)
                {
                    // DueDateString uses "MMM d" (abbreviated month, day without a leading zero)
                    // after the word "Due". DisplayDate uses "MMM dd, yyyy". The icon depends on
                    // status, due date and name, and a status that is not a TaskStatus name makes
                    // Enum.Parse throw from here.
                    journeyTaskList.Add(new JourneyTask
                    {
                        Id = task.TaskId,
                        StepId = task.StepId,
                        Name = task.TaskName,
                        Description = StripTagsCharArray(task.Description),
                        Icon = GetTaskIconSource(task.Status, task.DueDate, task.TaskName),
                        DueDate = task.DueDate,
                        DueDateString = "Due " + task.DueDate.ToString("MMM d"),
                        DisplayDate = task.DueDate.ToString("MMM dd, yyyy"),
                        ReadTime = task.ReadTime,
                        Instructions = BindInstructionsToTask(task.Instructions),
                        Status = task.Status
                    });
                }
            }
            return journeyTaskList;
        }

        /// <summary>
        /// Maps instructions to TaskInstruction items. Null input gives an empty collection.
        /// </summary>
        private ObservableCollection<TaskInstruction> BindInstructionsToTask(Instruction[] instructions)
        {
            ObservableCollection<TaskInstruction> instructionCollection = new ObservableCollection<TaskInstruction>();
            if (instructions != null)
            {
                // The try wraps the whole loop. If one instruction throws, for example on a null
                // Title, the items added before it are kept, the rest are dropped, and the error
                // is reported instead of propagating.
                try
                {

                    foreach (var instruction in instructions)
                    {
                        // An "Information" instruction is always shown as Complete, whatever its
                        // own status. A missing description becomes "No Description". The
                        // description of a "complete health screening" instruction (compared in
                        // lower case) stays hidden until CandidateData has HealthScreening data.
                        instructionCollection.Add(new TaskInstruction
                        {
                            InstructionId = instruction.InstructionId,
                            Description = instruction.Description == null ? "No Description" : instruction.Description,
                            Status = instruction.InstructionType == "Information" ? "Complete" : instruction.Status,
                            TaskId = instruction.TaskId,
                            TaskStatus = instruction.TaskStatus,
                            Title = instruction.Title,
                            TitleUrl = instruction.TitleUrl,
                            InstructionType = instruction.InstructionType,
                            InstructionTypeID = instruction.InstructionTypeID,
                            IsLinkVisible = instruction.InstructionTypeID == 2,
                            IsDescriptionVisible = !instruction.Title.ToLower().Equals("complete health screening") || CandidateData?.HealthScreening != null,
                            IsHiringManagerFormVisible = instruction.Title.Equals(Labels.BadgeVerification, StringComparison.OrdinalIgnoreCase),
                            Attachment = instruction.Attachment,
                            DescriptionUrl = instruction.DescriptionUrl,
                            TaskInstructionCheckboxes = instruction.TaskInstructionCheckboxes
                        });
                    }
                }
                catch (Exception ex)
                {
                    // The report includes AppUtilities.Candidate's number, so that static must
                    // already be set when an instruction fails to bind.
                    Dictionary<string, string> taskDetails = new Dictionary<string, string>();
                    taskDetails.Add("BindInstructionsToTask", string.Format("Failed to load the Journey Data from API to bind. - {0}", instructions));
                    taskDetails.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber.ToString());
                    Crashes.TrackError(ex, taskDetails);
                }
            }
            return instructionCollection;

        }

        #endregion

        #region Properties  

        public string RaceId { get; set; }

        public class JourneyStepViewModel : BindableObject
        {
        }

        /// <summary>
        /// Setting the collection renumbers every stage's Index label, so 4 stages get "1/4"
        /// through "4/4". Setting null or an empty list skips the numbering but still raises the
        /// change.
        /// </summary>
        public ObservableCollection<ChecklistStage> ChecklistData
        {
            get
            {
                return _checklistData;
            }
            set
            {
                _checklistData = value;
                if (_checklistData?.Count > 0)
                {
                    // IndexOf looks up each stage by equality, so if one stage appeared twice,
                    // both copies would get the first position's label.
                    _checklistData.ForEach(x => x.Index = string.Format("{0}/{1}", _checklistData.IndexOf(x) + 1, _checklistData.Count));
                }
                OnPropertyChanged("ChecklistData");
            }
        }
        public bool IsFirstDayStepSelected
        {
            get
            {
                return _isFirstDayStepSelected;
            }
            set
            {
                _isFirstDayStepSelected = value;
                OnPropertyChanged("IsFirstDayStepSelected");
            }
        }
        public IEnumerable<ChecklistTask> _selectedChecklistTasks;
        private IEnumerable<JourneyTask> _journeyTasks;
        public IEnumerable<JourneyTask> JourneyTasks
        {
            get
            {
                return _journeyTasks;
            }
            set
            {
                _journeyTasks = value;
                OnPropertyChanged("JourneyTasks");
            }

        }

        /// <summary>
        /// Set only by RenderJourneyTasks and raises no change notification, so bindings to it do
        /// not update on their own.
        /// </summary>
        public ChecklistStageEnum SelectedChecklistStageId { get; set; }

        public bool IsOfferLetterMore
        {
            get
            {
                return _IsOfferLetterMore;
            }
            set
            {
                _IsOfferLetterMore = value;
                OnPropertyChanged("IsOfferLetterMore");
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public HiringManager HiringManager
        {
            get => _hiringManager;
            set
            {
                _hiringManager = value;
                OnPropertyChanged("HiringManager");

            }
        }

        public bool isDueDateExpired
        {
            get
            {
                return _isDueDateExpired;
            }
            set
            {
                _isDueDateExpired = value;
                OnPropertyChanged("isDueDateExpired");
            }
        }

        /// <summary>
        /// True when the journey has steps or when the API returned no journey at all. False only
        /// when a journey came back with zero steps.
        /// </summary>
        public bool IsCheckList
        {
            get
            {
                return _hasCheckList;
            }
            set
            {
                _hasCheckList = value;
                OnPropertyChanged("IsCheckList");
            }
        }
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        #endregion

        #region ICommands
        /// <summary>
        /// Pull-to-refresh handler. It reloads only the journey, not candidate or facility data.
        /// Each read of this property creates a new Command instance.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            try
            {
                IsBusy = true;
                IsRefreshing = true;
                // Without connectivity nothing is fetched, but the finally block still clears both
                // busy flags.
                if (CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    await LoadData();
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Exception from OM", "Failed to load the Journey Data from API.");
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs on success, failure or no network, so the refresh spinner never stays on.
                IsRefreshing = false;
                IsBusy = false;
            }
        });

        public ICommand SelectedStageChangedCommand { get; private set; }

        public ICommand CheckListClickedCommand
        {
            get
            {
                // The command is cached, so every read returns the same instance.
                return _CheckListClickedCommand ?? (_CheckListClickedCommand = new Command<JourneyTask>(async (journeyTask) => await ChecklistStageCommandExecuted(journeyTask)));
            }
        }

        #endregion

        #region  Public method
        /// <summary>
        /// Full load for the journey screen. It checks the session timeout, clears the task-tap
        /// guard, then loads candidate, journey and facility data in that order.
        /// </summary>
        public async Task LoadJourneyData()
        {
            try
            {
                if (CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    IsBusy = true;
                    AppUtilities.IsTaskTapped = false;
                    // Candidate data comes before the journey because binding instructions reads
                    // CandidateData.HealthScreening.
                    await LoadCandidateData(false);
                    await LoadData();
                    await LoadFacilityLocation();
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Exception from OM", "Failed to load the Journey Data from API.");
                Crashes.TrackError(ex);
                // On any failure the app's main page is replaced with a new Journey page inside a
                // NavigationPage, discarding the current navigation stack.
                Application.Current.MainPage = new NavigationPage(new Views.Journey());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the journey for the stored candidate and requisition numbers, replaces
        /// ChecklistData with its steps and re-selects the stored stage. Exceptions are reported
        /// and swallowed, so callers see no error.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var CandiateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                var RequiationNumber = LocalStorageHelper.GetValue("RequisitionNumber");
                // Nothing is fetched and the notification count is not updated when no candidate
                // number is stored. An empty requisition number is still sent as an empty path
                // segment.
                if (!string.IsNullOrEmpty(CandiateNumber))
                {
                    var journeyRes = await WebAPIService.Instance.GetAsync<Models.Journey>(string.Format("candidate/{0}/requisition/{1}/journey/attachments", CandiateNumber, RequiationNumber), string.Empty);

                    if (journeyRes != null)

                    {

                        HiringManager = journeyRes?.HiringManager;
                        // Order all steps by their sort order field to ensure they are sorted correctly 
                        var steps = journeyRes?.Steps
                                        .OrderBy(x => x.SortOrder)
                                        .ToList();

                        // The setter numbers the stages before any stage is rendered.
                        ChecklistData = new ObservableCollection<ChecklistStage>(steps);

                        if (ChecklistData?.Count > 0)
                        {
                            IsCheckList = true;
                            AppUtilities.IsTaskTapped = false;
                            // -1 in AppUtilities.SelectedStageIndex means nothing has been
                            // selected yet, so the first stage is used.
                            var stageIndex = AppUtilities.SelectedStageIndex == -1 ? 0 : AppUtilities.SelectedStageIndex;

                            // Rendering first stores stageIndex statically. The command that
                            // follows then sees the same index, so it renders again only when this
                            // stage is not the first-day step, and it applies the highlight,
                            // description and telemetry.
                            RenderJourneyTasks(stageIndex, ChecklistData[stageIndex]);
                            SelectedStageChangedCommand?.Execute(ChecklistData[stageIndex]);
                            // By this point AppUtilities.SelectedStageIndex equals stageIndex,
                            // because RenderJourneyTasks has just stored it.
                            SelectedIndex = AppUtilities.SelectedStageIndex;
                            ChecklistData[stageIndex].Index = string.Format("{0}/{1}", stageIndex + 1, ChecklistData.Count);

                            // Shares the current step and the full step list statically for use
                            // outside this view model.
                            AppUtilities.CurrentStep = ChecklistData[stageIndex];
                            AppUtilities.AllSteps = ChecklistData.ToList();

                            // A stage without its own description falls back to the default label
                            // text.
                            if (string.IsNullOrWhiteSpace(Description))
                            {
                                Description = Labels.Description;
                            }
                        }
                        else
                        {
                            IsCheckList = false;

                        }
                    }
                    else
                    {
                        IsCheckList = true;
                    }
                    // Runs after every fetch with a stored candidate number, including when the
                    // journey response was null.
                    await UpdateNotificationCount();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Clears the first stage carrying the highlight colour by swapping its background back to
        /// white and its text to blue. If no stage is highlighted, it does nothing.
        /// </summary>
        private void ResetSelectedColor()
        {
            ChecklistStage oldItem = ChecklistData.FirstOrDefault(X => X.SelectedColor.Contains("#00338e"));
            if (oldItem != null)
            {
                oldItem.SelectedColor = "#ffffff";
                oldItem.TextColor = "#00338e";
            }
        }

        /// <summary>
        /// Opens the instructions page for a tapped task. The static IsTaskTapped flag lets only
        /// the first tap through until LoadJourneyData or LoadData clears it, which stops repeated
        /// taps from pushing several pages.
        /// </summary>
        private async Task ChecklistStageCommandExecuted(JourneyTask checklistTask)
        {
            if (!AppUtilities.IsTaskTapped)
            {
                AppUtilities.IsTaskTapped = true;
                // The task, candidate and hiring manager are published to AppUtilities before the
                // page is pushed without animation.
                AppUtilities.CurrentTask = checklistTask;
                AppUtilities.Candidate = CandidateData;
                AppUtilities.HiringManager = HiringManager;
                await Shell.Current.Navigation.PushAsync(new InstructionsDetail(), false);
            }
        }
        /// <summary>
        /// subscribe message events for updating local checklist/journey object when a task change happend in global search
        /// </summary>
        public void SubscribeMessageEvents()
        {
            // Reacts to a task being completed elsewhere. The argument is the task id, and only
            // tasks in the currently rendered stage are found.
            MessagingCenter.Subscribe<string, long>("Onboardme", "statusChanged", async (sender, arg) =>
            {
                // A task outside the displayed stage gives null, and then nothing is updated and
                // no notification count is refreshed.
                var currentTask = JourneyTasks.FirstOrDefault(x => x.Id.Equals(arg));

                if (currentTask != null)
                {
                    var currentStep = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId);
                    // Both the displayed JourneyTask and the underlying ChecklistTask are updated,
                    // so re-rendering the stage shows the same status without a reload.
                    var task = currentStep.Tasks.FirstOrDefault(t => t.TaskId == currentTask.Id);

                    //Check for tasks that should go into verifying state and not as a compeleted state
                    if (VerifyStateTasks.TasksToBeInVerifyState.Contains(currentTask.Name))
                    {
                        currentTask.Status = TaskStatus.Verifying.ToString();
                        currentTask.Icon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";

                        task.Status = TaskStatus.Verifying.ToString();
                        task.TaskIcon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                    }
                    else
                    {
                        currentTask.Status = TaskStatus.Complete.ToString();
                        currentTask.Icon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                        task.Status = TaskStatus.Complete.ToString();
                        task.TaskIcon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                    }
                   


                    

                    // Check if the candidate has completed the task's step, their first step, if yes then pop up first step completion page
                    if (!CandidateData.IsFirstStepCompleted)
                    {
                        // Checks the step the changed task belongs to, whichever stage that is. A
                        // task left in Verifying counts as not complete, so no popup appears until
                        // every task there is Complete.
                        var completeSteps = currentStep.Tasks.All(t => t.Status == TaskStatus.Complete.ToString());
                        if (completeSteps)
                        {
                            // Step 1 Completion popup page
                            navigation = DependencyService.Get<INavigation>();
                            // Shows the popup, stores the flag locally, posts a notification and
                            // updates the candidate record, in that order. The notification's step
                            // number is SelectedIndex plus one.
                            await navigation.PushPopupAsync(new FirstTaskComplete(Labels.FirstStepCompleteText), false);

                            //Update the db that the first step has been completed
                            await LocalStorageHelper.StoreValue("FirstStepCompleted", "true");

                            // Create Notification
                            Notification notification = new Models.Notification
                            {
                                IsRead = false,
                                Date = DateTime.Now,
                                NotificationMessage = string.Format("{0} {1}: {2}", Labels.FirstStepCompleteText, SelectedIndex + 1, currentStep.StepName),
                                NotificationType = NotificationType.FirstStep,
                                CandidateId = CandidateData.CandidateId,
                                PerformedBy = 1,
                                PerformedByName = "Onboard Me"
                            };
                            await WebAPIService.Instance.PostAsync<Notification, Notification>("notifications", notification);

                            //mark CandidateModel isFirstStepCompleted property as true in db
                            await
                    WebAPIService.Instance.PutAsync<bool, string>(string.Format("candidate/update/notification/{0}/requisition/{1}/{2}?type={3}", 
                        CandidateData.CandidateNumber, CandidateData.RequisitionNumber,NotificationType.FirstStep.ToString(),(int)FirstPositiuon.FirstStepComplete), string.Empty);

                            // Setting the in-memory flag stops the popup and notification from
                            // repeating for later completions.
                            CandidateData.IsFirstStepCompleted = true;
                        }
                    }

                    // Update the notificaton master count after the task is been changed to completed
                    await UpdateNotificationCount();
                }

            });

            // subscribe message events for updating local checklist/journey object when a task's hiring manager/Admin has reset the status to open
            MessagingCenter.Subscribe<string, long>("Onboardme", "statusChangedToOpen", async (sender, arg) =>
            {
                // Reverses a status to Open when it is reset elsewhere, again only for tasks in
                // the displayed stage, and updates both the JourneyTask and ChecklistTask copies.
                var currentTask = JourneyTasks.FirstOrDefault(x => x.Id.Equals(arg));

                if (currentTask != null)
                {
                    var task = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId).Tasks.FirstOrDefault(t => t.TaskId == currentTask.Id);
                    currentTask.Status = TaskStatus.Open.ToString();
                    currentTask.Icon = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
                    task.Status = TaskStatus.Open.ToString();
                    task.TaskIcon = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
                }
            });
        }
        /// <summary>
        /// This method is need to unsubscribe the update local oject events subscribed 
        /// </summary>
        public void UnsubscribeStatusChanges()
        {
            // Uses the same subscriber value and message names as SubscribeMessageEvents, so both
            // handlers registered there are removed.
            MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChanged");
            MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChangedToOpen");
        }
        /// <summary>
        /// returns icon path/uri for the respective task status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public string GetTaskIconSource(string status, DateTimeOffset dueDate, string taskName)
        {
            // A due-date warning takes priority over every status icon.
            var showDueDateWarning = ValidateDueDate(dueDate, taskName, status);
            string iconResult = string.Empty;
            TaskStatus taskStatus;
            // Enum.Parse is case-sensitive here and throws for a string that is not a TaskStatus
            // member name.
            taskStatus = (TaskStatus)Enum.Parse(typeof(TaskStatus), status);

            if (showDueDateWarning)
            {
                iconResult = "resource://VirtualTracker.Resources.Icons.icon-status-icon-warning.svg";
            }
            else
            {
                switch (taskStatus)
                {
                    case TaskStatus.Locked:
                        iconResult = "resource://VirtualTracker.Resources.Icons.task-status-locked-icon.svg";
                        break;
                    case TaskStatus.Open:
                        iconResult = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
                        break;

                    case TaskStatus.Complete:
                        iconResult = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                        break;
                    case TaskStatus.Verifying:
                        iconResult = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                        break;
                    // A TaskStatus member other than the four handled cases gets an empty icon
                    // path.
                    default:
                        break;
                }
            }
            return iconResult;
        }

        #endregion
    }
}
