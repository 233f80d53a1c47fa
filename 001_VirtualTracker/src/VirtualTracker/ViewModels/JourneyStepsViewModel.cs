/*
 * Loads a candidate's journey from the web API, orders its stages and tasks by SortOrder, and
 * exposes them as bindable stages (ChecklistData) and as view items for the stage being shown
 * (JourneyTasks). LoadJourneyData or RefreshCommand call LoadData, which restores the stage index
 * kept in AppUtilities.SelectedStageIndex. LoadData renders that stage through RenderJourneyTasks
 * and then runs SelectedStageChangedCommand to highlight it. Tapping a task places it and related
 * data in AppUtilities statics before the instructions page is pushed. MessagingCenter handlers,
 * added by SubscribeMessageEvents and removed by UnsubscribeStatusChanges, update a task's status
 * and icon in both the view list and the stage data, and raise a one-time first-step notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TaskStatus = VirtualTracker.Enums.TaskStatus;

namespace VirtualTracker.ViewModels
{
    /// <summary>
    /// State is split between instance properties bound by the view and static AppUtilities fields
    /// (SelectedStageIndex, IsTaskTapped, CurrentStep, AllSteps, CurrentTask), which outlive any
    /// one instance and which this class both reads and writes.
    /// </summary>
    public class JourneyStepsViewModel : BaseViewModel
    {
        #region Private Declarations
        /// <summary>
        /// Created lazily by CheckListClickedCommand so the same command instance is returned on
        /// every read.
        /// </summary>
        private ICommand _CheckListClickedCommand;
        private bool _IsOfferLetterMore;
        private string _Description;
        private int _selectedIndex;
        private HiringManager _hiringManager;
        private bool _isDueDateExpired;
        private bool _isFirstDayStepSelected;
        private ObservableCollection<ChecklistStage> _checklistData;
        private bool _hasCheckList;
        private INavigation navigation;
        public IEnumerable<ChecklistTask> _selectedChecklistTasks;
        private IEnumerable<JourneyTask> _journeyTasks;
        private bool isRefreshing;
        #endregion

        public JourneyStepsViewModel()
        {
            // Runs when the user picks a stage and also from LoadData after a load. The item
            // should belong to ChecklistData, because otherwise IndexOf yields -1 and
            // RenderJourneyTasks falls back to the first stage.
            SelectedStageChangedCommand = new Command<ChecklistStage>((item) =>
            {
                var selectedStageIndex = ChecklistData.IndexOf(item);
                if (item != null)
                {
                    // Re-renders unless the same index is picked again while it is the first-day
                    // step, so reselecting that step keeps its current task list.
                    if ((AppUtilities.SelectedStageIndex != selectedStageIndex) || !item.StepName.Equals(Labels.FirstDayStep))
                    {
                        RenderJourneyTasks(selectedStageIndex, item);

                        // The first stage (index 0) is forced available and turns
                        // IsOfferLetterMore on, and every other stage turns it off.
                        if (selectedStageIndex == 0)
                        {
                            IsOfferLetterMore = true;
                            item.IsAvailable = true;
                        }
                        else
                        {
                            IsOfferLetterMore = false;
                        }
                        if (item.StepName.Equals(Labels.FirstDayStep, StringComparison.InvariantCultureIgnoreCase))
                        {
                            IsFirstDayStepSelected = true;
                        }
                        else
                        {
                            IsFirstDayStepSelected = false;
                        }
                        // Clears the previous stage's highlight before this item is highlighted
                        // below, so that only one stage shows the primary color.
                        ResetSelectedColor();
                    }
                    // The selected stage gets a Primary background with White text, and
                    // ResetSelectedColor gives the previous one a White background with
                    // PrimaryText. These lines run even when rendering was skipped, so the
                    // highlight and description are always reapplied.
                    item.SelectedColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["Primary"]);
                    item.TextColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["White"]);
                    Description = item.Description;
                    item.IsLineVisible = true;
                    var properties = new Dictionary<string, string>
                    {
                        {
                            "StepId", item.StepId.ToString()
                        },
                        {
                            "StepName", item.StepName.ToString()
                        },
                    };
                    // Reports which stage's tasks were viewed, keyed by step id and step name.
                    TrackEvent(TelemetryEventName.Step, TelemetryAction.StepTasksViewed, properties);
                }
            });
        }

        /// <summary>
        /// Builds the task list for the stage at selectedStageIndex and records that index in
        /// SelectedIndex and AppUtilities.SelectedStageIndex, which LoadData reads to reopen the
        /// same stage. Tasks come from ChecklistData at that index, while the stage argument only
        /// receives the position label and the step icon, so callers pass the stage found at that
        /// index.
        /// </summary>
        public void RenderJourneyTasks(int selectedStageIndex, ChecklistStage stage)
        {
            if (stage != null)
            {
                // A -1 from IndexOf becomes 0. Larger indexes are not clamped and throw if they
                // are past the end of ChecklistData.
                selectedStageIndex = selectedStageIndex < 0 ? 0 : selectedStageIndex;
                // For example, index 2 in a five-stage list gives "3/5".
                stage.Index = $"{selectedStageIndex + 1}/{ChecklistData.Count}";
                SelectedChecklistStageId = ChecklistData[selectedStageIndex].StageId;

                // Tasks are shown in SortOrder. A null Tasks array stays null here, and
                // BindTasksToJourney turns it into an empty list.
                var selectedChecklistTasks = ChecklistData[selectedStageIndex].Tasks?.OrderBy(x => x.SortOrder);
                JourneyTasks = BindTasksToJourney(selectedChecklistTasks);

                SelectedIndex = selectedStageIndex;
                AppUtilities.SelectedStageIndex = selectedStageIndex;

                //Set Step Icon
                stage.StepIcon = stage.GetStepIconSource(stage.Status);
            }
        }

        #region Association
        /// <summary>
        /// Converts stage tasks into view items, keeping input order. The icon lookup parses Status
        /// with Enum.Parse, so a status that cannot be mapped to TaskStatus throws out of this
        /// method and JourneyTasks is not assigned.
        /// </summary>
        private IEnumerable<JourneyTask> BindTasksToJourney(IEnumerable<ChecklistTask> tasks)
        {
            List<JourneyTask> journeyTasks = new List<JourneyTask>();

            if (tasks != null)
            {
                foreach (var task in tasks)
                {
                    // DueDateString puts "Due " before an abbreviated month and a day without a
                    // leading zero. DisplayDate uses a two-digit day and a four-digit year. Both
                    // use the current culture's month names.
                    journeyTasks.Add(new JourneyTask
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
            return journeyTasks;
        }

        /// <summary>
        /// Maps API instructions to view items. Information instructions are always shown as
        /// Complete, a missing description becomes "No Description", and the link is shown only
        /// when InstructionTypeID is 2. The health-screening description stays hidden until
        /// CandidateData has a HealthScreening value, and the title match ignores case through
        /// ToLower.
        /// </summary>
        private ObservableCollection<TaskInstruction> BindInstructionsToTask(Instruction[] instructions)
        {
            var observableCollectionInstruction = new ObservableCollection<TaskInstruction>();
            if (instructions != null)
            {
                // A failure part-way through, such as a null Title, is reported, and the
                // instructions added before it are still returned while the rest are dropped.
                try
                {
                    foreach (var item in instructions)
                    {
                        observableCollectionInstruction.Add(new TaskInstruction
                        {
                            InstructionId = item.InstructionId,
                            Description = item.Description == null ? "No Description" : item.Description,
                            Status = item.InstructionType == "Information" ? "Complete" : item.Status,
                            TaskId = item.TaskId,
                            TaskStatus = item.TaskStatus,
                            Title = item.Title,
                            TitleUrl = item.TitleUrl,
                            InstructionType = item.InstructionType,
                            InstructionTypeID = item.InstructionTypeID,
                            IsLinkVisible = item.InstructionTypeID == 2,
                            IsDescriptionVisible = !item.Title.ToLower().Equals("complete health screening") || CandidateData?.HealthScreening != null,
                            IsHiringManagerFormVisible = item.Title.Equals(Labels.BadgeVerification, StringComparison.InvariantCultureIgnoreCase),
                            Attachment = item.Attachment,
                            DescriptionUrl = item.DescriptionUrl,
                            TaskInstructionCheckboxes = item.TaskInstructionCheckboxes
                        });
                    }
                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string>
                    {
                        { "BindInstructionsToTask", string.Format("Failed to load the Journey Data from API to bind. - {0}",instructions)
                        },
                        {
                            "CandidateNumber",    AppUtilities.Candidate.CandidateNumber.ToString()
                        },
                    };

                    // The error is reported with the candidate number rather than rethrown, so the
                    // task still renders with whatever instructions were mapped.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }

            }
            return observableCollectionInstruction;
        }
        #endregion

        /// <summary>
        /// Setting this labels every stage with its 1-based position and the total, so four stages
        /// get "1/4" through "4/4". An empty or null collection gets no labels, and the labels
        /// follow the collection's order at the time of assignment.
        /// </summary>
        public ObservableCollection<ChecklistStage> ChecklistData
        {
            get { return _checklistData; }
            set
            {
                _checklistData = value;

                //Adding Index in stepper
                if (_checklistData?.Count > 0)
                    _checklistData.ForEach(x => { x.Index = $"{_checklistData.IndexOf(x) + 1}/{_checklistData.Count}"; });
                OnPropertyChanged(nameof(ChecklistData));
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
                OnPropertyChanged(nameof(IsFirstDayStepSelected));
            }
        }

        public IEnumerable<JourneyTask> JourneyTasks
        {
            get
            {
                return _journeyTasks;
            }
            set
            {
                _journeyTasks = value;
                OnPropertyChanged(nameof(JourneyTasks));
            }
        }

        /// <summary>
        /// Raises no property change, so bindings do not see updates. It is set by
        /// RenderJourneyTasks.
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
                OnPropertyChanged(nameof(IsOfferLetterMore));
            }
        }
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }


        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public HiringManager HiringManager
        {
            get => _hiringManager;
            set
            {
                _hiringManager = value;
                OnPropertyChanged(nameof(HiringManager));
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
                OnPropertyChanged(nameof(isDueDateExpired));
            }
        }

        /// <summary>
        /// Backed by _hasCheckList. It is true when the journey has stages, and LoadData also sets
        /// it true when the API result is null.
        /// </summary>
        public bool IsCheckList
        {
            get => _hasCheckList;
            set
            {
                _hasCheckList = value;
                OnPropertyChanged(nameof(IsCheckList));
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

        /// <summary>
        /// Expression-bodied, so each read returns a new Command. It reloads only the journey
        /// through LoadData, not candidate data or facility location. The finally block stops the
        /// refresh indicator even when the timeout check or the load throws.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            try
            {
                IsBusy = true;
                IsRefreshing = true;
                if (CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    await LoadData();
                }
            }
            catch (Exception e)
            {
                e.Data.Add("Exception from OM", "Failed to load the Journey Data from API.");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        });



        public ICommand SelectedStageChangedCommand { get; private set; }
        /// <summary>
        /// ??= creates the command on the first read and reuses it afterwards.
        /// </summary>
        public ICommand CheckListClickedCommand => _CheckListClickedCommand ??= new Command<JourneyTask>(async (JourneyTask journeyTask) =>
        {
            await ChecklistStageCommandExecuted(journeyTask);
        });

        #region Asynchronous Methods
        /// <summary>
        /// Full load for the screen. Candidate data is loaded before LoadData, whose instruction
        /// mapping reads CandidateData. Any exception is reported and the main page is replaced
        /// with a new Journey page inside a NavigationPage. LoadData catches its own errors, so
        /// only connectivity, timeout, candidate or facility failures reach this handler.
        /// </summary>
        public async Task LoadJourneyData()
        {
            try
            {
                if (CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    // IsBusy is set only after the timeout check succeeds, and the finally block
                    // clears it on every path.
                    IsBusy = true;
                    // Clears the guard set by ChecklistStageCommandExecuted so tasks can be opened
                    // again.
                    AppUtilities.IsTaskTapped = false;
                    await LoadCandidateData(false);
                    await LoadData();
                    await LoadFacilityLocation();

                }
            }
            catch (Exception e)
            {
                e.Data.Add("Exception from OM", "Failed to load the Journey Data from API.");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                Application.Current.MainPage = new NavigationPage(new Views.Journey());
            }

            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the journey for the stored candidate and requisition numbers, and does nothing
        /// when no candidate number is stored. Stages are sorted by SortOrder before ChecklistData
        /// is set, and setting it relabels their positions.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                var requisition = LocalStorageHelper.GetValue("RequisitionNumber");
                if (!string.IsNullOrEmpty(candidateNumber))
                {
                    // A missing requisition number is interpolated as an empty path segment.
                    var result = await WebAPIService.Instance.GetAsync<Models.Journey>($"candidate/{candidateNumber}/requisition/{requisition}/journey/attachments", "");

                    if (result != null)
                    {
                        HiringManager = result?.HiringManager;

                        var checklistStages = result?.Steps.OrderBy(x => x.SortOrder).ToList();
                        ChecklistData = new ObservableCollection<ChecklistStage>(checklistStages);

                        if (ChecklistData?.Count > 0)
                        {
                            IsCheckList = true;
                            AppUtilities.IsTaskTapped = false;

                            // A value of -1 in AppUtilities.SelectedStageIndex means no stage has
                            // been chosen yet and maps to the first stage. A stored index past the
                            // new stage count throws below and is caught by this method.
                            var currentStepIndex = AppUtilities.SelectedStageIndex == -1 ? 0 : AppUtilities.SelectedStageIndex;

                            // RenderJourneyTasks stores currentStepIndex in
                            // AppUtilities.SelectedStageIndex first, so the command sees an
                            // unchanged index and skips its second render only for the first-day
                            // step. For any other stage it renders again, and in every case it
                            // applies the highlight, description and telemetry.
                            RenderJourneyTasks(currentStepIndex, ChecklistData[currentStepIndex]);
                            SelectedStageChangedCommand?.Execute(ChecklistData[currentStepIndex]);

                            // By now AppUtilities.SelectedStageIndex equals currentStepIndex, so
                            // this matches the rendered stage.
                            SelectedIndex = AppUtilities.SelectedStageIndex;
                            ChecklistData[currentStepIndex].Index = $"{currentStepIndex + 1}/{ChecklistData.Count}";
                            // Exposes the current stage and a new list of all stages through
                            // AppUtilities.
                            AppUtilities.CurrentStep = ChecklistData[currentStepIndex];
                            AppUtilities.AllSteps = ChecklistData.ToList();

                            //Description...
                            if (string.IsNullOrWhiteSpace(Description))
                            {
                                // Falls back to a default label when the chosen stage has no
                                // description.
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
                         // A null API result leaves the previous stages in place and still sets
                         // IsCheckList to true.
                         IsCheckList = true;
                    }

                    //Check notification count
                    await UpdateNotificationCount();

                }
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so callers such as RefreshCommand and
                // LoadJourneyData never see them.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        #endregion
        #region Misc
        /// <summary>
        /// Finds the first stage whose SelectedColor contains the Primary hex string, which is the
        /// highlighted one, and restores its unselected colors. Only that one stage is reset.
        /// </summary>
        private void ResetSelectedColor()
        {
            var colorString = ColorHelpers.GetHexString((Color)Application.Current.Resources["Primary"]);
            var alreadySelected = ChecklistData.FirstOrDefault(X => X.SelectedColor.Contains(colorString));
            if (alreadySelected != null)
            {
                alreadySelected.SelectedColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["White"]);
                alreadySelected.TextColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["PrimaryText"]);
            }
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// IsTaskTapped is set before the awaited push so that a second tap during navigation is
        /// ignored, and LoadJourneyData and LoadData clear it again. The task, candidate and hiring
        /// manager are placed in AppUtilities before InstructionsDetail is created, and the push is
        /// not animated.
        /// </summary>
        private async Task ChecklistStageCommandExecuted(JourneyTask checklistTask)
        {
            if (!AppUtilities.IsTaskTapped)
            {
                AppUtilities.IsTaskTapped = true;
                AppUtilities.CurrentTask = checklistTask;
                AppUtilities.Candidate = CandidateData;
                AppUtilities.HiringManager = HiringManager;
                await Shell.Current.Navigation.PushAsync(new InstructionsDetail(), false);
            }
        }
        #endregion

        #region MessagingCenter
        /// <summary>
        /// Registers two handlers for messages from a string sender that carry a task id. Each call
        /// adds further registrations, so call UnsubscribeStatusChanges before subscribing again.
        /// </summary>
        public void SubscribeMessageEvents()
        {
            MessagingCenter.Subscribe<string, long>("Onboardme", "statusChanged",
                async (sender, arg) =>
                {
                    //Update Task from list
                    var currentTask = JourneyTasks.FirstOrDefault(x => x.Id.Equals(arg));
                    // Only tasks of the stage currently held in JourneyTasks can be found, so an
                    // id from another stage is ignored.
                    if (currentTask != null)
                    {
                        // The matching ChecklistTask in the stage data is updated as well, so the
                        // new status survives the next RenderJourneyTasks.
                        var currentStep = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId);
                        var task = currentStep.Tasks.FirstOrDefault(t => t.TaskId == currentTask.Id);
                        // Tasks named in VerifyStateTasks.TasksToBeInVerifyState move to Verifying
                        // instead of Complete.
                        if (Helpers.VerifyStateTasks.TasksToBeInVerifyState.Contains(currentTask.Name)) //Verify state task
                        {
                            //Update the Journey task list
                            currentTask.Status = TaskStatus.Verifying.ToString();
                            currentTask.Icon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                            //Update the task in Tasks DataSOurce list
                            task.Status = TaskStatus.Verifying.ToString();
                            task.TaskIcon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                        }
                        else
                        {
                            //Update the Journey task list
                            currentTask.Status = TaskStatus.Complete.ToString();
                            currentTask.Icon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";

                            //Update the task in Tasks DataSOurce list
                            task.Status = TaskStatus.Complete.ToString();
                            task.TaskIcon = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                        }
                        // Raises the first-step event once, when every task in this step has the
                        // status "Complete", so a Verifying task holds it back. The flag is set
                        // last, after the popup, the local storage write, the notification post
                        // and the put, so a failure in between leaves it false and the sequence
                        // can run again on a later status change.
                        if (!CandidateData.IsFirstStepCompleted)
                        {
                            if (currentStep.Tasks.All(t => t.Status == "Complete"))
                            {
                                navigation = DependencyService.Get<INavigation>();
                                await navigation.PushPopupAsync(new FirstTaskComplete(Labels.FirstStepCompleteText));
                                //Set it to local storage
                                await LocalStorageHelper.StoreValue("FirstStepCompleted", "true");
                                // The message names the step by SelectedIndex + 1, so index 0
                                // gives the label followed by "1: " and the step name.
                                var firstStepCompleteMessage = new Notification
                                {
                                    IsRead = false,
                                    Date = DateTime.Now,
                                    NotificationMessage = $"{Labels.FirstStepCompleteText} {SelectedIndex + 1}: {currentStep.StepName}",
                                    NotificationType = NotificationType.FirstStep,
                                    CandidateId = CandidateData.CandidateId,
                                    PerformedBy = 1,
                                    PerformedByName = "Onboard Me"

                                };
                                await WebAPIService.Instance.PostAsync<Notification, Notification>("notifications", firstStepCompleteMessage);
                                await WebAPIService.Instance.PutAsync<bool, string>(string.Format("candidate/update/notification/{0}/requisition/{1}/{2}?type={3}", CandidateData.CandidateNumber, CandidateData.RequisitionNumber, NotificationType.FirstStep.ToString(), (int)FirstPositiuon.FirstStepComplete), string.Empty);
                                CandidateData.IsFirstStepCompleted = true;
                            }
                        }

                        // Refreshes the notification count after every matched status change,
                        // whether or not the first-step event ran.
                        await UpdateNotificationCount();
                    }
                }
                );
            // Reverts a task to Open with the empty icon in both lists, without touching the
            // first-step flag or notifications.
            MessagingCenter.Subscribe<string, long>("Onboardme", "statusChangedToOpen",
                async (sender, arg) =>
                {
                    //Update Task from list
                    var currentTask = JourneyTasks.FirstOrDefault(x => x.Id.Equals(arg));
                    if (currentTask != null)
                    {
                        var currentStep = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId);
                        var task = currentStep.Tasks.FirstOrDefault(t => t.TaskId == currentTask.Id);
                        //Update the Journey task list
                        currentTask.Status = TaskStatus.Open.ToString();
                        currentTask.Icon = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";

                        //Update the task in Tasks DataSOurce list
                        task.Status = TaskStatus.Open.ToString();
                        task.TaskIcon = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
                    }
                }
                );
        }

        /// <summary>
        /// Removes both handlers registered under the "Onboardme" subscriber.
        /// </summary>
        public void UnsubscribeStatusChanges()
        {
            MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChanged");
            MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChangedToOpen");
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The status is parsed before the overdue check, so an unknown status throws even for an
        /// overdue task. An overdue task always gets the warning icon whatever its status.
        /// Otherwise each of the four handled statuses maps to its own icon, and any other
        /// TaskStatus value returns an empty string.
        /// </summary>
        public string GetTaskIconSource(string status, DateTimeOffset dueDate, string taskName)
        {
            var isOverdue = ValidateDueDate(dueDate, taskName, status);
            string iconSource = string.Empty;
            TaskStatus taskStatus = (TaskStatus)Enum.Parse(typeof(TaskStatus), status);
            if (isOverdue)
            {
                iconSource = "resource://VirtualTracker.Resources.Icons.icon-status-icon-warning.svg";
            }
            else
            {
                switch (taskStatus)
                {
                    case TaskStatus.Locked:
                        iconSource = "resource://VirtualTracker.Resources.Icons.task-status-locked-icon.svg";
                        break;
                    case TaskStatus.Open:
                        iconSource = "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
                        break;
                    case TaskStatus.Complete:
                        iconSource = "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                        break;
                    case TaskStatus.Verifying:
                        iconSource = "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                        break;
                }
            }
            return iconSource;
        }
        #endregion
    }
}
