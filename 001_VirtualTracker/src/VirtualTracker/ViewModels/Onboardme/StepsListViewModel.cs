/*
 * Loads a candidate's onboarding journey from the web API into checklist stages ordered by
 * SortOrder, then gives each stage a progress text and an icon based on its status and its tasks.
 * SetCurrentTask turns a chosen task into the shared AppUtilities.CurrentTask that the task detail
 * view reads. The message handlers read SelectedStage and ChecklistData, so both must be set
 * before any "Onboardme" message arrives. When a status changes, the handlers update the task in
 * both collections so the two stay in step. SubscribeMessageEvents and UnsubscribeStatusChanges
 * act on the same four messages and go together.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
	/// <summary>
	/// Steps List View Model for CheckList Steps.
	/// </summary>
	public class StepsListViewModel : BaseViewModel
	{
		/// <summary>
		/// Icon resource paths used for both stage and task icons; IconAlert also overrides the
		/// normal icon when a due date has passed.
		/// </summary>
		public const string IconAlert = "resource://VirtualTracker.Resources.Icons.ic-small-alert.svg";
		public const string IconOpen = "resource://VirtualTracker.Resources.Icons.ic-small-todo.svg";
		public const string IconCompleted = "resource://VirtualTracker.Resources.Icons.ic-small-completed.svg";
		public const string IconLocked = "resource://VirtualTracker.Resources.Icons.ic-small-locked.svg";
		public const string IconVerifing = "resource://VirtualTracker.Resources.Icons.ic-small-verifying.svg";

		/// <summary>
		/// Fixed progress texts for locked, completed and verifying stages; open and alert stages
		/// get a computed text instead.
		/// </summary>
		public const string ProgressStatusLocked = "Locked";
		public const string ProgressStatusCompleted = "Completed";
		public const string ProgressStatusVerifying = "Verifying";
		/// <summary>
		/// Set only inside the statusChanged handler, just before the first-step popup is shown.
		/// </summary>
		private INavigation navigation;
		private ObservableCollection<ChecklistStage> _checklistData;
		private ChecklistStage _selectedStage;
		private HiringManager _hiringManager;


		/// <summary>
		/// The constructor does nothing; the data comes from LoadJourneyData, and nothing in this
		/// class assigns SelectedStage.
		/// </summary>
		public StepsListViewModel()
		{

		}

		/// <summary>
		/// Gets or sets the navigation gets step tasks from page.
		/// </summary>
		/// <value>The checklist data.</value>
		public ObservableCollection<ChecklistStage> ChecklistData
		{
			get { return _checklistData; }
			// The change notification fires only when the whole collection is replaced, which
			// LoadJourneyData does on each load.
			set
			{
				_checklistData = value;
				OnPropertyChanged("ChecklistData");
			}
		}
		/// <summary>
		/// Gets or sets the selected stage.
		/// </summary>
		/// <value>The selected stage.</value>
		public ChecklistStage SelectedStage
		{
			get { return _selectedStage; }
			set
			{
				_selectedStage = value;
				OnPropertyChanged("SelectedStage");
			}
		}
		public HiringManager HiringManager
		{
			get { return _hiringManager; }
			set
			{
				_hiringManager = value;
				OnPropertyChanged("HiringManager");
			}
		}
		/// <summary>
		/// Load the Journey Data for Candidate from api to generate checklist steps with tasks data.
		/// </summary>
		public async Task LoadJourneyData()
		{

			// Both values come from local storage under these exact keys and form the request
			// path.
			var candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
			string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");

			try
			{
				var candidateResponse = await WebAPIService.Instance.GetAsync<Journey>($"candidate/{candidateNumber}/requisition/{requisitionNumber}/journey/attachments");
				// A null response leaves the earlier data in place, but the notification count is
				// still refreshed.
				if (candidateResponse != null)
				{
					HiringManager = candidateResponse.HiringManager;
					// Sorting ascending makes the last element the step with the highest
					// SortOrder; for example, sort orders 3, 1, 2 become 1, 2, 3, and the stage
					// with 3 is marked IsLastStep.
					var result = candidateResponse.Steps.OrderBy(x => x.SortOrder).ToList();
					ChecklistData = new System.Collections.ObjectModel.ObservableCollection<ChecklistStage>(result);
					if (ChecklistData.Any())
					{
						// AppUtilities.AllSteps holds the same stage objects, so the progress
						// values set below also show there.
						AppUtilities.AllSteps = ChecklistData.ToList();
						ChecklistData[ChecklistData.Count - 1].IsLastStep = true;
						foreach (var checklistStage in ChecklistData)
						{
							SetStepProgress(checklistStage);
						}
					}
				}
				await UpdateNotificationCount();
			}
			catch (Exception ex)
			{
				// Any failure, including an Enum.Parse error in SetStepProgress, is reported to
				// App Center with both numbers and is not rethrown. Stages processed before the
				// failure keep their values.
				var Crashedproperties = new System.Collections.Generic.Dictionary<string, string>
				{
					{ "Loading Journey", $"Error loading journey data" },
					{ "CandidateNumber", candidateNumber },
				{ "RequisitionNumber", requisitionNumber },
				};
				Crashes.TrackError(ex, Crashedproperties);
			}
		}
		/// <summary>
		/// Sets the step progress and quantifies the progress statistics.
		/// </summary>
		/// <param name="stage">Stage.</param>

		public void SetStepProgress(ChecklistStage stage)
		{
			if (stage != null)
			{
				// The step name is compared with Labels.FirstDayStep without regard to case.
				if (stage.StepName.Equals(Labels.FirstDayStep, StringComparison.InvariantCultureIgnoreCase))
				{
					stage.IsFirstDayStep = true;
				}
				else
				{
					stage.IsFirstDayStep = false;
				}

				// Enum.Parse is case-sensitive and throws on a status that is not a StepStatus
				// name.
				StepStatus stepStatus = (StepStatus)Enum.Parse(typeof(StepStatus), stage.Status);
				// Open and alert stages count tasks whose TaskStatus is Complete; for example, 1
				// of 4 gives "1/4 Completed".
				switch (stepStatus)
				{
					case StepStatus.Locked:
						stage.ProgressStatus = ProgressStatusLocked;
						break;
					case StepStatus.Open:
					case StepStatus.Alert:
						var number = stage.Tasks.Count(t => t.TaskStatus == Enums.TaskStatus.Complete);
						stage.ProgressStatus = number + "/" + stage.Tasks.Count + " Completed";
						break;
					case StepStatus.Complete:
						stage.ProgressStatus = ProgressStatusCompleted;
						break;
				}
				// A status outside these four cases leaves StepIcon unchanged.
				switch (stepStatus)
				{
					case StepStatus.Locked:
						stage.StepIcon = IconLocked;
						break;
					case StepStatus.Open:
						stage.StepIcon = IconOpen;
						break;
					case StepStatus.Complete:
						stage.StepIcon = IconCompleted;
						break;
					case StepStatus.Alert:
						stage.StepIcon = IconAlert;
						break;
				}

				// If stage is open, check all tasks to see if they are verifying or complete
				bool isVerifying = false;
				// For a stage that is not complete, an expired due date forces the alert icon and
				// returns early, keeping the progress text set above.
				if (stepStatus != StepStatus.Complete)
				{
					if (stage.IsDueDateExpired)
					{
						stage.StepIcon = IconAlert;
						return;
					}
					// All stops at the first task that is neither verifying nor complete, but
					// isVerifying matters only when All returns true, and then every task has been
					// visited. For example, tasks Verifying and Complete give "Verifying";
					// Complete and Complete keep the text set above. An empty task list gives true
					// with isVerifying false, so nothing changes.
					bool isVerifyingOrCompleted = stage.Tasks.All(task =>
					{
						bool taskIsVerifying = task.TaskStatus == Enums.TaskStatus.Verifying;
						isVerifying |= taskIsVerifying;
						return taskIsVerifying || task.TaskStatus == Enums.TaskStatus.Complete;
					});

					if (isVerifyingOrCompleted && isVerifying)
					{
						stage.ProgressStatus = ProgressStatusVerifying;
						stage.StepIcon = IconVerifing;
					}
				}
			}
		}

		/// <summary>
		/// Sets the current task and used to populate data in the task description view.
		/// </summary>
		/// <param name="task">Task.</param>
		public void SetCurrentTask(ChecklistTask task)
		{
			// A null task leaves the previous CurrentTask in place. The instruction handlers look
			// up this object's Id.
			if (task != null)
			{
				// The due date is formatted twice: a short "Due" label with month and day, and a
				// full date with the year. Month names follow the current culture.
				AppUtilities.CurrentTask = new JourneyTask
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
				};
			}
		}

		/// <summary>
		/// Gets the task icon source.
		/// </summary>
		/// <returns>The task icon source.</returns>
		/// <param name="status">Status.</param>
		/// <param name="dueDate">Due date.</param>
		public string GetTaskIconSource(string status, DateTimeOffset dueDate, string taskName)
		{
			// A due-date warning takes precedence over status. The status is still parsed first,
			// so an unknown status throws even when a warning would be shown. Statuses outside the
			// four cases return an empty string.
			bool showDueDateWarning = ValidateDueDate(dueDate, taskName, status);
			string source = string.Empty;
			Enums.TaskStatus taskStatus = (Enums.TaskStatus)Enum.Parse(typeof(Enums.TaskStatus), status);
			if (showDueDateWarning)
			{
				source = IconAlert;
			}
			else
			{
				switch (taskStatus)
				{
					case Enums.TaskStatus.Locked:
						source = IconLocked;
						break;
					case Enums.TaskStatus.Open:
						source = IconOpen;
						break;
					case Enums.TaskStatus.Complete:
						source = IconCompleted;
						break;
					case Enums.TaskStatus.Verifying:
						source = IconVerifing;
						break;
				}
			}
			return source;
		}

		/// <summary>
		/// The handlers take a string sender and a long argument; Unsubscribe must use the same
		/// types and message names to remove them.
		/// </summary>
		public void SubscribeMessageEvents()
		{
			// subscribe to status changed
			MessagingCenter.Subscribe<string, long>("Onboardme", "statusChanged", async (sender, arg) =>
			{
				// The task is found by id in SelectedStage, and its twin is found in ChecklistData
				// by step id and task id. Both are updated so either view reflects the change.
				var currentTask = SelectedStage.Tasks.FirstOrDefault(x => x.TaskId.Equals(arg));

				if (currentTask != null)
				{
					var currentStep = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId);
					if (currentStep != null)
					{
						var currentChecklistTask = currentStep.Tasks.FirstOrDefault(t => t.TaskId == currentTask.TaskId);
						if (currentChecklistTask != null)
						{
							// Tasks whose names appear in VerifyStateTasks.TasksToBeInVerifyState
							// go to Verifying instead of Complete.
							if (VerifyStateTasks.TasksToBeInVerifyState.Contains(currentTask.TaskName))
							{
								currentTask.Status = Enums.TaskStatus.Verifying.ToString();
								currentTask.TaskIcon = IconVerifing;

								currentChecklistTask.Status = Enums.TaskStatus.Verifying.ToString();
								currentChecklistTask.TaskIcon = IconVerifing;
							}
							else
							{
								currentTask.Status = Enums.TaskStatus.Complete.ToString();
								currentTask.TaskIcon = IconCompleted;

								currentChecklistTask.Status = Enums.TaskStatus.Complete.ToString();
								currentChecklistTask.TaskIcon = IconCompleted;
							}
						}
					}
					// This check runs until the first step is flagged complete. Because it
					// compares Status strings with "Complete", a step with any Verifying task does
					// not count.
					if (!CandidateData.IsFirstStepCompleted)
					{
						bool complete = currentStep != null && currentStep.Tasks.All(t => t.Status == "Complete");

						if (complete)
						{
							navigation = DependencyService.Get<INavigation>();
							// The steps run in order: popup, local flag, notification post,
							// candidate update, then the in-memory flag. If one of these awaits
							// throws, the later steps do not run.
							await navigation.PushPopupAsync(new Views.FirstTaskComplete(Labels.FirstStepCompleteText), false);
							await LocalStorageHelper.StoreValue("FirstStepCompleted", "true");
							var notification = new Notification
							{
								IsRead = false,
								Date = DateTime.Now,
								NotificationMessage = Labels.FirstStepCompleteText + " " + currentStep.SortOrder + ": " + currentStep.StepName,
								NotificationType = NotificationType.FirstStep,
								CandidateId = CandidateData.CandidateId,
								PerformedBy = 1,
								PerformedByName = "Onboard Me"
							};
							await WebAPIService.Instance.PostAsync<Notification, Notification>("notifications", notification);
							await WebAPIService.Instance.PutAsync<bool, string>($"candidate/update/notification/{CandidateData.CandidateNumber}/requisition/{CandidateData.RequisitionNumber}/{NotificationType.FirstStep}?type={(int)FirstPositiuon.FirstStepComplete}", string.Empty);
							CandidateData.IsFirstStepCompleted = true;
						}
					}
					// The notification count is refreshed after every matched status change,
					// including after the first step is done.
					await UpdateNotificationCount();
				}
			});

			// Reopening sets both copies of the task back to Open with the open icon.
			MessagingCenter.Subscribe<string, long>("Onboardme", "statusChangedToOpen", (sender, arg) =>
			{
				var currentTask = SelectedStage.Tasks.FirstOrDefault(x => x.TaskId.Equals(arg));

				if (currentTask != null)
				{
					var currentChecklistTask = ChecklistData.FirstOrDefault(x => x.StepId == currentTask.StepId).Tasks.FirstOrDefault(t => t.TaskId == currentTask.TaskId);
					currentTask.Status = Enums.TaskStatus.Open.ToString();
					currentTask.TaskIcon = IconOpen;
					currentChecklistTask.Status = Enums.TaskStatus.Open.ToString();
					currentChecklistTask.TaskIcon = IconOpen;
				}
			});

			MessagingCenter.Subscribe<string, long>("Onboardme", "instructionChangedToCompleted", (sender, arg) =>
			{
				var instructionId = arg;
				// The task is found through AppUtilities.CurrentTask, so SetCurrentTask must have
				// run first. The message argument is the instruction id.
				var currentTask = SelectedStage.Tasks.FirstOrDefault(x => x.TaskId.Equals(AppUtilities.CurrentTask.Id));

				if (currentTask != null)
				{
					foreach (var item in currentTask.Instructions)
					{
						// Every instruction whose id matches is marked Complete; instructions that
						// do not match keep their status.
						if (item.InstructionId == instructionId)
						{
							item.Status = InstructionStatusEnum.Complete.ToString();
						}
					}
				}
			});

			MessagingCenter.Subscribe<string, long>("Onboardme", "instructionChangedToOpen", (sender, arg) =>
			{
				var instructionId = arg;
				// Mirrors the handler above but sets matching instructions back to Open.
				var currentTask = SelectedStage.Tasks.FirstOrDefault(x => x.TaskId.Equals(AppUtilities.CurrentTask.Id));

				if (currentTask != null)
				{
					foreach (var item in currentTask.Instructions)
					{
						if (item.InstructionId == instructionId)
						{
							item.Status = InstructionStatusEnum.Open.ToString();
						}
					}
				}
			});
		}

		/// <summary>
		/// Removes all four handlers registered by SubscribeMessageEvents.
		/// </summary>
		public void UnsubscribeStatusChanges()
		{
			MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChanged");
			MessagingCenter.Unsubscribe<string, long>("Onboardme", "statusChangedToOpen");
			MessagingCenter.Unsubscribe<string, long>("Onboardme", "instructionChangedToCompleted");
			MessagingCenter.Unsubscribe<string, long>("Onboardme", "instructionChangedToOpen");
		}

		/// <summary>
		/// Binds the instructions to task.
		/// </summary>
		/// <returns>The instructions to task.</returns>
		/// <param name="instructions">Instructions.</param>
		private ObservableCollection<TaskInstruction> BindInstructionsToTask(Instruction[] instructions)
		{
			// A null array gives an empty collection. If mapping fails, the instructions added
			// before the failure are still returned.
			var taskInstructions = new System.Collections.ObjectModel.ObservableCollection<TaskInstruction>();
			if (instructions != null)
			{
				try
				{
					foreach (var item in instructions)
					{
						// "Information" instructions always show as complete. A null description
						// becomes "No Description", and the link shows only when InstructionTypeID
						// is exactly 2. The description is hidden only for the "complete health
						// screening" title, matched after ToLower, when the candidate has no
						// health screening. A null Title throws into the catch below.
						taskInstructions.Add(new TaskInstruction
						{
							InstructionId = item.InstructionId,
							Description = item.Description == null ? "No Description" : item.Description,
							Status = item.InstructionType == "Information" ? Enums.TaskStatus.Complete.ToString() : item.Status,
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
				catch (Exception e)
				{
					var Crashedproperties = new System.Collections.Generic.Dictionary<string, string>
					{
						{ "BindInstructionsToTask", $"Failed to load the Journey Data from API to bind. - {instructions}" },
						{ "CandidateNumber", AppUtilities.Candidate?.CandidateNumber?.ToString() },
					};
					Crashes.TrackError(e, Crashedproperties);
				}
			}
			return taskInstructions;
		}
	}
}
