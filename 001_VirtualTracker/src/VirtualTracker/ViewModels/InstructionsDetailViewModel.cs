/*
 * Drives the instruction list for one journey task. The constructor picks up the shared current
 * task, starts a background due-date check and, for the health screening task, a geocode of the
 * candidate's address. GetInstructions rebuilds the task from a navigation query, stores it back
 * in AppUtilities, runs BindInstructionsToView to prepare each instruction's display flags and
 * then publishes Instructions, Attachments and Links. Tap commands open attachments, links or
 * expand a row. A status change is sent to the server, may trigger the one-time first-task popup
 * and notification, and is broadcast through MessagingCenter by UpdateTaskStatus.
 */
#region Using

using CarouselView.FormsPlugin.Abstractions;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using VirtualTracker.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

#endregion Using

/// <summary>
/// Instructions detail view model
/// </summary>
namespace VirtualTracker.ViewModels
{
	/// <summary>
	/// Instructions details view model
	/// </summary>
	public class InstructionsDetailViewModel : BaseViewModel
	{
		#region Initialize Variables

		/// <summary>
		/// Command backing fields stay null until their property is first read, then the same
		/// instance is returned on every later read.
		/// </summary>
		private ICommand _LinkClickCommand = null;
		private ICommand _AttachmentLinkClickCommand = null;
		private ICommand _DescriptionLinkClickCommand = null;
		private ICommand _UpdateStatusCommand = null;
		private HiringManager _hiringManager;
		/// <summary>
		/// Assigned from DependencyService only on the first-task popup path of
		/// UpdateStatusCommandExecuted.
		/// </summary>
		private INavigation navigation;
		/// <summary>
		/// Gets or sets the is data loaded.
		/// </summary>
		/// <value>The is data loaded.</value>
		public bool IsDataLoaded { get; set; }

		/// <summary>
		/// Holds the geocoded position of the health screening address, written by GetLatAndLong.
		/// </summary>
		private Position _myPosition;
		/// <summary>
		/// GetLatAndLong adds a pin to this existing collection rather than replacing it, so the
		/// change reaches the view through the collection's own events.
		/// </summary>
		private ObservableCollection<Pin> _pinCollection = new ObservableCollection<Pin>();

		/// <summary>
		/// Null until BindInstructionsToView assigns CurrentTask.Instructions. UpdateTaskStatus,
		/// Attachments, Links and the first-task check all read this list.
		/// </summary>
		private IEnumerable<TaskInstruction> _Instructions;
		private bool _dueDateWarningAlert;
		private bool _instructionLabelVisible;
		private string _dueDateAlertString;
		/// <summary>
		/// Set once by the constructor: false for Locked, Complete and Verifying tasks and true for
		/// every other status.
		/// </summary>
		private bool _isInstructionsDisable;

		/// <summary>
		/// Gets or sets the current task.
		/// </summary>
		/// <value>The current task.</value>
		public JourneyTask CurrentTask { get; set; }

		private double geolongitude;
		/// <summary>
		/// Gets or sets the geo longitude.
		/// </summary>
		/// <value>
		/// The geo longitude.
		/// </value>
		public double GeoLongitude
		{
			get { return geolongitude; }
			set { geolongitude = value; OnPropertyChanged("GeoLongitude"); }
		}

		private double geolatitude;

		/// <summary>
		/// Gets or sets the geo latitude.
		/// </summary>
		/// <value>
		/// The geo latitude.
		/// </value>
		public double GeoLatitude
		{
			get { return geolatitude; }
			set { geolatitude = value; OnPropertyChanged("GeoLatitude"); }
		}

		/// <summary>
		/// Gets or sets the hiring manager.
		/// </summary>
		/// <value>The hiring manager.</value>
		public HiringManager HiringManager
		{
			get { return _hiringManager; }
			set { _hiringManager = value; OnPropertyChanged("HiringManager"); }
		}

		/// <summary>
		/// Gets or sets the task status color.
		/// </summary>
		/// <value>The task status color.</value>
		public string TaskStatusColor { get; set; }

		/// <summary>
		/// Gets or sets the task status title.
		/// </summary>
		/// <value>The task status title.</value>
		public string TaskStatusTitle { get; set; }

		/// <summary>
		/// Gets or sets the task status icon.
		/// </summary>
		/// <value>The task status icon.</value>
		public string TaskStatusIcon { get; set; }

		/// <summary>
		/// Gets or sets my position.
		/// </summary>
		/// <value>My position.</value>
		public Position MyPosition
		{
			get { return _myPosition; }
			set
			{
				_myPosition = value;
				OnPropertyChanged("MyPosition");
			}
		}
		/// <summary>
		/// Gets or sets the pin collection.
		/// </summary>
		/// <value>The pin collection.</value>
		public ObservableCollection<Pin> PinCollection
		{
			get
			{
				return _pinCollection;
			}
			set
			{
				_pinCollection = value;
				OnPropertyChanged("PinCollection");
			}
		}
		/// <summary>
		/// Gets or sets the instructions.
		/// </summary>
		/// <value>The instructions.</value>
		public IEnumerable<TaskInstruction> Instructions
		{
			get { return _Instructions; }
			set
			{
				_Instructions = value;
				OnPropertyChanged("Instructions");
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether [due date warning alert].
		/// </summary>
		/// <value><c>true</c> if [due date warning alert]; otherwise, <c>false</c>.</value>
		public bool DueDateWarningAlert
		{
			get
			{
				return _dueDateWarningAlert;
			}
			set
			{
				_dueDateWarningAlert = value;
				OnPropertyChanged("DueDateWarningAlert");
			}
		}
		/// <summary>
		/// Gets or sets the due date alert string.
		/// </summary>
		/// <value>The due date alert string.</value>
		public string DueDateAlertString
		{
			get
			{
				return _dueDateAlertString;
			}
			set
			{
				_dueDateAlertString = value;
				OnPropertyChanged("DueDateAlertString");
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether [instruction label visible].
		/// </summary>
		/// <value><c>true</c> if [instruction label visible]; otherwise, <c>false</c>.</value>
		public bool InstructionLabelVisible
		{
			get
			{
				return _instructionLabelVisible;
			}
			set
			{
				_instructionLabelVisible = value;
				OnPropertyChanged("InstructionLabelVisible");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is instructions disable.
		/// </summary>
		/// <value><c>true</c> if this instance is instructions disable; otherwise, <c>false</c>.</value>
		public bool IsInstructionsDisable
		{
			get
			{
				return _isInstructionsDisable;
			}
			set
			{
				_isInstructionsDisable = value;
				OnPropertyChanged("IsInstructionsDisable");
			}
		}

		/// <summary>
		/// Written by GetLatAndLong from the health screening address and reused as the map pin
		/// label.
		/// </summary>
		private string _address;

		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		/// <value>
		/// The address.
		/// </value>
		public string Address
		{
			get { return _address; }
			set
			{
				_address = value;
				OnPropertyChanged("Address");
			}
		}

		private Position _position;

		/// <summary>
		/// Gets or sets the geo position.
		/// </summary>
		/// <value>
		/// The geo position.
		/// </value>
		public Position GeoPosition
		{
			get { return _position; }
			set { _position = value; OnPropertyChanged("GeoPosition"); }
		}

		private ObservableCollection<MapLocation> _mapLocations = new ObservableCollection<MapLocation>();

		/// <summary>
		/// Gets or sets the map locations.
		/// </summary>
		/// <value>
		/// The map locations.
		/// </value>
		public ObservableCollection<MapLocation> MapLocations
		{
			get { return _mapLocations; }
			set { _mapLocations = value; OnPropertyChanged("MapLocations"); }
		}

		#endregion Initialize Variables

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="InstructionsDetailViewModel" /> class.
		/// </summary>
		public InstructionsDetailViewModel()
		{
			// Stays false until GetInstructions has built and bound a task.
			IsDataLoaded = false;
			// Can be null when the page is opened by route. GetInstructions then supplies the task
			// later.
			CurrentTask = AppUtilities.CurrentTask;

			// CandidateData comes from the base class and is filled from the shared candidate only
			// when the base left it null.
			if (CandidateData == null)
			{
				CandidateData = AppUtilities.Candidate;
			}
			// Cleared before the null check, so a page without a task shows an empty title.
			Title = string.Empty;
			if (CurrentTask == null)
			{
				return;
			}

			// Enum.Parse matches member names case-sensitively and throws for a status string that
			// is not a TaskStatus name. For example, "Open" falls to default and gives true.
			switch ((Enums.TaskStatus)Enum.Parse(typeof(Enums.TaskStatus), CurrentTask.Status))
			{
				case Enums.TaskStatus.Locked:
				case Enums.TaskStatus.Complete:
				case Enums.TaskStatus.Verifying:
					IsInstructionsDisable = false;
					break;
				default:
					IsInstructionsDisable = true;
					break;
			}
			// Visible by default. The background check below runs on the thread pool, so the
			// constructor returns before it finishes and may later hide this label.
			InstructionLabelVisible = true;
			//Check If Due Date Has Still X Amount Of Days
			Task.Run(async () =>
			{
				DisplayDueDateWarning = ValidateDueDate(CurrentTask.DueDate, CurrentTask.Name, CurrentTask.Status);

				if (DisplayDueDateWarning)
				{
					// The task name fills the format placeholder of the localized warning text.
					DueDateAlertString = string.Format(Labels.DuedateApproachingString, CurrentTask.Name);
					DueDateWarningAlert = true;
					InstructionLabelVisible = false;
				}
				else
				{
					// Only the text is cleared here. DueDateWarningAlert keeps its current value,
					// which is false on a new instance.
					DueDateAlertString = "";
					DisplayDueDateWarning = false;
				}
			});

			// Defaults to the task name. The two checks below compare it exactly with localized
			// labels, and only the first one changes the title.
			Title = CurrentTask.Name;

			if (CurrentTask.Name == Labels.ReviewFirstDayScheduleTitle)
			{
				Title = Labels.ConnectWithYourManagerTitle;
			}

			else if (CurrentTask.Name == Labels.CultureGuideTitle)
			{
				Title = Labels.CultureGuideTitle;
			}

			// Geocoding runs only for the health screening task and only when candidate data is
			// present. It is not awaited, so the pin appears after construction.
			if (CurrentTask.Name == Labels.HealthScreeningLabel && CandidateData != null)
			{
				Task.Run(async () =>
				{
					await GetLatAndLong(CandidateData);
				});
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// Command opening and closing detail views
		/// </summary>
		ICommand _moreCommand;
		/// <summary>
		/// Gets the more command.
		/// </summary>
		/// <value>
		/// The more command.
		/// </value>
		public ICommand MoreCommand =>
		_moreCommand ??
		(_moreCommand = new Command<TaskInstruction>(instruction =>
		{
			// Toggles the row's expanded state. See MoreCommandExecuted.
			MoreCommandExecuted(instruction);
		}));
		/// <summary>
		/// Gets the link click command.
		/// </summary>
		/// <value>The link click command.</value>
		public ICommand LinkClickCommand
		{
			get
			{
				if (_LinkClickCommand == null)
				{
					_LinkClickCommand = new Command<string>(link =>
					LinkClickCommandExecuted(link));
				}

				return _LinkClickCommand;
			}
		}
		/// <summary>
		/// Gets the attachment link click command.
		/// </summary>
		/// <value>The attachment link click command.</value>
		public ICommand AttachmentLinkClickCommand
		{
			get
			{
				if (_AttachmentLinkClickCommand == null)
				{
					_AttachmentLinkClickCommand = new Command<TaskInstruction>(taskInstruction =>
					AttachmentLinkClickCommandExecuted(taskInstruction));
				}

				return _AttachmentLinkClickCommand;
			}
		}
		/// <summary>
		/// Gets the description link click command.
		/// </summary>
		/// <value>The description link click command.</value>
		public ICommand DescriptionLinkClickCommand
		{
			get
			{
				if (_DescriptionLinkClickCommand == null)
				{
					_DescriptionLinkClickCommand = new Command<string>(link =>
					DescriptionLinkClickCommandExecuted(link));
				}

				return _DescriptionLinkClickCommand;
			}
		}
		/// <summary>
		/// Gets the update status command.
		/// </summary>
		/// <value>The update status command.</value>
		public ICommand UpdateStatusCommand
		{
			get
			{
				if (_UpdateStatusCommand == null)
				{
					// The async lambda awaits the status update, but Command does not return that
					// task to whoever executes it.
					_UpdateStatusCommand = new Command<TaskInstruction>(async (instruction) => await UpdateStatusCommandExecuted(instruction));
				}

				return _UpdateStatusCommand;
			}
		}
		#endregion Commands

		/// <summary>
		/// Binds the instructions to view.
		/// </summary>
		public Task BindInstructionsToView()
		{
			// Falls back to the shared current task. If there is still none, nothing is touched
			// and Instructions keeps its old value.
			if (CurrentTask == null) { CurrentTask = AppUtilities.CurrentTask; }
			if (CurrentTask == null) { return Task.CompletedTask; }

			// Status is matched case-sensitively. An unmatched status leaves the three display
			// properties at their previous values, which are null on a new instance, and none of
			// them raises a change notification.
			switch (CurrentTask.Status)
			{
				case "Open":
					// Open uses the same "Complete" colour resource as completed tasks but shows
					// the unchecked icon.
					TaskStatusColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["Complete"]);
					TaskStatusTitle = "Mark as done";
					TaskStatusIcon = "resource://VirtualTracker.Resources.Icons.check_off.svg";
					break;

				case "Complete":
					TaskStatusColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["Complete"]);
					TaskStatusTitle = "Completed";
					TaskStatusIcon = "resource://VirtualTracker.Resources.Icons.ic-small-completed.svg";
					break;

				case "Locked":
					TaskStatusColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["Locked"]);
					TaskStatusTitle = "Locked";
					TaskStatusIcon = "resource://VirtualTracker.Resources.Icons.ic_locked_white.svg";
					break;

				case "Verifying":
					TaskStatusColor = ColorHelpers.GetHexString((Color)Application.Current.Resources["Verifying"]);
					TaskStatusTitle = "Verifying";
					TaskStatusIcon = "resource://VirtualTracker.Resources.Icons.verifying_clock.svg";
					break;
				default:
					break;
			}

			// Counter used only to single out the first instruction in the list.
			var i = 1;
			foreach (var taskinstruction in CurrentTask.Instructions)
			{
				if (i == 1)
				{
					// Only the first instruction gets this border colour.
					taskinstruction.OneTimeBgBorderColor = "#d3d5d7";
				}
				i++;

				// Any instruction with a title URL is switched to type id 2, whatever id the
				// server sent.
				if (!string.IsNullOrWhiteSpace(taskinstruction.TitleUrl))
				{
					taskinstruction.InstructionTypeID = 2;
				}

				// For a task whose status contains "Lock", such as "Locked", every instruction
				// except information and content types takes the task status as its type. A
				// "Checkbox" instruction becomes "Locked". This mutates the shared task's
				// instruction objects.
				if (CurrentTask.Status.Contains("Lock") && taskinstruction.InstructionType.ToLower() != "information" && taskinstruction.InstructionType.ToLower() != "content")
				{
					taskinstruction.InstructionType = CurrentTask.Status;
				}

                // The title is lower-cased before the fixed-text comparison. The description stays
                // hidden while the candidate has no health screening record.
                if (taskinstruction.Title.ToLower().Equals("complete health screening") && CandidateData.HealthScreening == null) {
                    taskinstruction.IsDescriptionVisible = false;
                }

				// A content instruction with at least one checkbox shows its checkbox list, and
				// its description text is emptied.
				if (taskinstruction.TaskInstructionCheckboxes != null && taskinstruction.TaskInstructionCheckboxes.Length > 0
					&& taskinstruction.InstructionType.Equals("content", StringComparison.CurrentCultureIgnoreCase))
				{
					taskinstruction.IsInstructionCheckboxVisible = true;
					taskinstruction.Description = string.Empty;
				}

				// Each call flips the arrow icon. An instruction whose ImageLogo is null or the up
				// arrow becomes arrow_down and collapsed, while one already on arrow_down flips to
				// expanded. Binding the same objects twice toggles them again.
				MoreCommandExecuted(taskinstruction);
			}

			// Assigned after the loop so one change notification publishes the fully prepared
			// list.
			Instructions = CurrentTask.Instructions;
			return Task.CompletedTask;
		}
        #region Command Executions
        /// <summary>
        /// Toggles the expanded state of an instruction.
        /// </summary>
        /// <param name="instruction">The task instruction.</param>
        private void MoreCommandExecuted(TaskInstruction instruction)
        {
            // The icon string is the toggle state. IsExpanded is derived from it on the next line,
            // so both always agree after this method.
            instruction.ImageLogo = instruction.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? "resource://VirtualTracker.Resources.Icons.arrow_up.svg" : "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
            instruction.IsExpanded = instruction.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? false : true;

            // Telemetry is sent only when a row opens, not when it closes.
            if (instruction.IsExpanded)
            {
                var eventProperties = new Dictionary<string, string>();
                eventProperties.Add("InstructionId", instruction.InstructionId.ToString());
                eventProperties.Add("InstructionName", instruction.Title);
                TrackEvent(TelemetryEventName.TaskInstruction, TelemetryAction.TaskInstructionDescriptionViewed, eventProperties);
            }

            // Case-insensitive title match. The map shows only when a non-blank screening address
            // exists. Otherwise the "check back soon" view is shown instead.
            if (instruction.Title.ToLower() == Labels.CompleteHealthScreeningTitle.ToLower())
            {
                if (CandidateData != null && CandidateData.HealthScreening != null && !string.IsNullOrWhiteSpace(CandidateData.HealthScreening.Address))
                {
                    instruction.IsMapVisible = true;
                    instruction.IsCheckbackSoonVisible = false;
                }
                else {
                    instruction.IsMapVisible = false;
                    instruction.IsCheckbackSoonVisible = true;
                }
            }

        }

        /// <summary>
        /// Opens the link through WebAuthenticator with the app's redirect URI as callback and
        /// ignores the result. Any exception is reported to App Center with the link, including a
        /// malformed URI thrown by the Uri constructor or a cancelled sign-in.
        /// </summary>
        private async void LinkClickCommandExecuted(string link)
        {
            try
            {
                var authUrl = new Uri(link);
                var callbackUrl = new Uri(AppConstant.RedirectURI);
                await WebAuthenticator.AuthenticateAsync(authUrl, callbackUrl);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>();
                properties.Add("ScreenDetailView", "View Link");
                properties.Add("Link", link);
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Updates the task status.
        /// </summary>
        /// <param name="instruction">The instruction.</param>
        /// <returns></returns>
        public async Task UpdateStatusCommandExecuted(TaskInstruction instruction)
        {
            // When no connection is available, the method returns without any message or retry.
            if (WebAPIService.Instance.IsConnectionAvailable())
            {
                Notification notification = null;
                // Candidate and requisition numbers are read from local storage under these exact
                // keys to build the route.
                string CandidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                string RequisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");
                IsBusy = true;
                // The instruction id and its Status go in the path with a null body. IsBusy covers
                // only this call, and the boolean result is not used.
                await WebAPIService.Instance.PutAsync<bool, string>($"candidate/{CandidateNumber}/requisition/{RequisitionNumber}/journey/instruction/{instruction.InstructionId}/{instruction.Status}", null);
                IsBusy = false;

                // Status is the value just sent to the server. Any casing of "complete" takes this
                // branch.
                if (instruction.Status.ToLower().Equals("complete"))
                {
                    // The first-task flow runs at most once per candidate and is guarded by this
                    // flag.
                    if (!CandidateData.IsFirstTaskCompleted)
                    {
                        // Requires no Checkbox-type instruction with InstructionStatus still false
                        // and the task not listed in VerifyStateTasks. This check runs before
                        // InstructionStatus is set below, so a Checkbox instruction being
                        // completed now still counts as pending here.
                        if (!Instructions.Any(x => x.InstructionType.Equals("Checkbox") && !x.InstructionStatus) && !VerifyStateTasks.TasksToBeInVerifyState.Contains(CurrentTask.Name))
                        {
                            // Order here: popup, local flag, notification record, server-side
                            // notification update, in-memory flag, then the badge count refresh.
                            navigation = DependencyService.Get<INavigation>();
                            await navigation.PushPopupAsync(new FirstTaskComplete(Labels.FirstTaskCompleteText), false);
                            await LocalStorageHelper.StoreValue("FirstTaskCompleted", "true");
                            notification = new Notification() { IsRead = false, Date = DateTime.Now, NotificationMessage = Labels.FirstTaskCompleteText, NotificationType = NotificationType.FirstTask, CandidateId = CandidateData.CandidateId, PerformedBy = 1, PerformedByName = "Onboard Me" };
                            await WebAPIService.Instance.PostAsync<Notification, Notification>("notifications", notification);
                            // The notification type goes both as a name in the path and as its
                            // integer value in the query string.
                            await WebAPIService.Instance.PutAsync<bool, String>($"candidate/update/notification/{CandidateData.CandidateNumber}/requisition/{CandidateData.RequisitionNumber}/{NotificationType.FirstTask.ToString()}?type={(int)NotificationType.FirstTask}",string.Empty);
                            // Set only after the server calls succeed. An exception before this
                            // line leaves the flag false, so the flow can run again.
                            CandidateData.IsFirstTaskCompleted = true;
                            await UpdateNotificationCount();
                        }
                    }

                    // Only the complete path sets this flag. Reopening an instruction does not
                    // clear it here.
                    instruction.InstructionStatus = true;
                }


                // Completion telemetry follows InstructionStatus, not the status just sent.
                if (instruction.InstructionStatus)
                {
                    var eventProperties = new Dictionary<string, string>();
                    eventProperties.Add("InstructionId", instruction.InstructionId.ToString());
                    eventProperties.Add("InstructionName", instruction.Title);
                    TrackEvent(TelemetryEventName.TaskInstruction, TelemetryAction.TaskInstructionCompleted, eventProperties);
                }

                // Reports whether the sent status was complete, together with the instruction id.
                UpdateTaskStatus(instruction.Status.ToLower().Equals("complete"), instruction.InstructionId);
            }
        }

        /// <summary>
        /// Chooses a viewer from the SasUri text. Image extensions open ImageViewer. On Android
        /// every other file goes to PDFViewer with the remote path. On other platforms a .pdf is
        /// downloaded to a local file first, and any other file is passed remotely.
        /// </summary>
        private async void AttachmentLinkClickCommandExecuted(TaskInstruction taskInstruction)
        {
            try
            {
                IsBusy = true;
                // Contains looks anywhere in the URL, including the query string, and is
                // case-sensitive. A path ending ".PNG" falls through to the PDF branches.
                string path = taskInstruction.Attachment.SasUri;
                string title = taskInstruction.Attachment.FileName;
                if ((path.Contains(".png") || path.Contains(".jpeg") || path.Contains(".jpg")))
                {
                    await Shell.Current.Navigation.PushAsync(new ImageViewer(path, title));
                    // Busy stays on for five seconds after the push. The finally block clears it
                    // again, including on error.
                    IsBusy = true;
                    await System.Threading.Tasks.Task.Delay(5000);
                    IsBusy = false;
                }
                else
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        await Shell.Current.Navigation.PushAsync(new PDFViewer(path, title));
                        IsBusy = true;
                        await System.Threading.Tasks.Task.Delay(5000);
                        IsBusy = false;
                    }
                    else
                    {
                        if (path.Contains(".pdf"))
                        {
                            using WebClient wc = new WebClient();
                            // A fresh GUID name means each open writes a new file into the
                            // Personal folder instead of overwriting an earlier one. Nothing here
                            // deletes these files.
                            string filename = Guid.NewGuid().ToString();
                            Uri uri = new Uri(path);
                            byte[] pdfBytes = await wc.DownloadDataTaskAsync(uri);
                            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            string tempFilename = filename + ".pdf";
                            File.WriteAllBytes(Path.Combine(folder, tempFilename), pdfBytes);
                            string tempPath = Path.Combine(folder, tempFilename);

                            await Shell.Current.Navigation.PushAsync(new PDFViewer(tempPath, title));
                            IsBusy = true;
                            await System.Threading.Tasks.Task.Delay(5000);
                            IsBusy = false;
                        }
                        else
                        {
                            await Shell.Current.Navigation.PushAsync(new PDFViewer(path, title));
                            IsBusy = true;
                            await System.Threading.Tasks.Task.Delay(5000);
                            IsBusy = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>();
                properties.Add("ScreenDetailView", "View Attachment");
                // The error report records LocationUrl, not the SasUri that was opened.
                properties.Add("Blob Url", taskInstruction.Attachment.LocationUrl);
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The browser page reads its URL, title and telemetry event from AppUtilities static
        /// fields, so these must be set before GoToAsync. The link itself is used as the title.
        /// </summary>
        private async void DescriptionLinkClickCommandExecuted(string link)
        {
            try
            {
                IsBusy = true;
                AppUtilities.InAppBrowserURL = link;
                AppUtilities.InstructionTitle = link;
                AppUtilities.EventName = TelemetryEventName.URLView;
                await Shell.Current.GoToAsync("InAppBrowser");
                IsBusy = true;
                await System.Threading.Tasks.Task.Delay(5000);
                IsBusy = false;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>();
                properties.Add("ScreenDetailView", "View Description Url");
                properties.Add("Description Url", link);
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion Command Executions

        /// <summary>
        /// Alias over DueDateWarningAlert. Change notifications are raised only under the
        /// "DueDateWarningAlert" name.
        /// </summary>
        public bool WarningAlert
        {
            get { return DueDateWarningAlert; }
            set { DueDateWarningAlert = value; }
        }

        /// <summary>
        /// Computed from the base DisplayDueDateWarning flag with no change notification of its
        /// own, so it is read when the binding evaluates it.
        /// </summary>
        public Color DueDateLabelColor => DisplayDueDateWarning ? Color.FromHex("#E74C3C") : Color.FromHex("#00338e");

        /// <summary>
        /// Each read builds a new filtered list, or returns null while Instructions is null.
        /// GetInstructions raises the change for this and Links after binding.
        /// </summary>
        public IEnumerable<TaskInstruction> Attachments => Instructions?.Where(i => i.IsAttachmentVisible).ToList();

        public IEnumerable<TaskInstruction> Links => Instructions?.Where(i => i.IsDescriptionUrlVisible).ToList();

        /// <summary>
        /// A new Command is created on every read. Taps are routed in order: attachment first, then
        /// description URL, then title URL, and otherwise the row toggles.
        /// </summary>
        public ICommand InstructionTappedCommand => new Command<TaskInstruction>(instruction =>
        {
            if (instruction.IsAttachmentVisible)
                AttachmentLinkClickCommand.Execute(instruction);
            else if (instruction.IsDescriptionUrlVisible)
                DescriptionLinkClickCommand.Execute(instruction.DescriptionUrl);
            else if (!string.IsNullOrWhiteSpace(instruction.TitleUrl))
            {
                AppUtilities.InAppBrowserURL = instruction.TitleUrl;
                AppUtilities.InstructionTitle = instruction.Title;
                AppUtilities.EventName = TelemetryEventName.URLView;
                // The title URL path uses the instruction title, unlike
                // DescriptionLinkClickCommandExecuted. GoToAsync is not awaited.
                Shell.Current.GoToAsync("InAppBrowser");
            }
            else
                MoreCommandExecuted(instruction);
        });

        /// <summary>
        /// Does nothing until a task exists, then refreshes statuses from the server.
        /// </summary>
        public async Task ScreenDetailsViewAppearing()
        {
            if (CurrentTask == null)
                return;
            await SyncingCurrentTask();
        }

        /// <summary>
        /// Reloads the journey and copies the task status and each matching instruction's status
        /// onto the shown objects. It does not rerun BindInstructionsToView, so the status title,
        /// colour and icon keep their earlier values.
        /// </summary>
        public async Task SyncingCurrentTask()
        {
            var task = await LoadTask(CurrentTask.Id);
            if (task == null)
                return;
            CurrentTask.Status = task.Status;
            // A task without instructions is treated as an empty list. Server instructions with no
            // matching shown id are skipped.
            foreach (var instruction in task.Instructions ?? new Instruction[0])
            {
                var shown = CurrentTask.Instructions.FirstOrDefault(i => i.InstructionId == instruction.InstructionId);
                // Information instructions keep their local status, which GetInstructions forces
                // to "Complete".
                if (shown != null && instruction.InstructionType != "Information")
                    shown.Status = instruction.Status;
            }
        }

        /// <summary>
        /// The taskId query value must parse as a long, or nothing happens. The locally cached
        /// steps are searched first, and the server is called only when the task is not found
        /// there.
        /// </summary>
        public async void GetInstructions(NameValueCollection query)
        {
            if (!long.TryParse(query["taskId"], out var taskId))
                return;
            var task = AppUtilities.AllSteps.Where(s => s.Tasks != null).SelectMany(s => s.Tasks).FirstOrDefault(t => t.TaskId == taskId) ?? await LoadTask(taskId);
            if (task == null)
                return;
            // Builds a fresh JourneyTask from the checklist task. DisplayDate uses the current
            // culture with an abbreviated month, two-digit day and four-digit year. Information
            // instructions are given status "Complete".
            CurrentTask = new JourneyTask
            {
                Id = task.TaskId,
                StepId = task.StepId,
                Name = task.TaskName,
                Description = task.Description,
                DueDate = task.DueDate,
                DisplayDate = task.DueDate.ToString("MMM dd, yyyy"),
                ReadTime = task.ReadTime,
                Status = task.Status,
                Instructions = new ObservableCollection<TaskInstruction>((task.Instructions ?? new Instruction[0]).Select(i => new TaskInstruction
                {
                    InstructionId = i.InstructionId,
                    TaskId = i.TaskId,
                    Title = i.Title,
                    TitleUrl = i.TitleUrl,
                    Description = i.Description,
                    DescriptionUrl = i.DescriptionUrl,
                    InstructionType = i.InstructionType,
                    InstructionTypeID = i.InstructionTypeID,
                    Status = i.InstructionType == "Information" ? "Complete" : i.Status,
                    Attachment = i.Attachment,
                    TaskInstructionCheckboxes = i.TaskInstructionCheckboxes
                }))
            };
            // Stored in the shared slot so BindInstructionsToView and later instances of this view
            // model see the same task.
            AppUtilities.CurrentTask = CurrentTask;
            Title = CurrentTask.Name;
            OnPropertyChanged(nameof(CurrentTask));
            // Binding runs before Attachments and Links are raised, because both read the
            // Instructions it assigns.
            await BindInstructionsToView();
            OnPropertyChanged(nameof(Attachments));
            OnPropertyChanged(nameof(Links));
            IsDataLoaded = true;
        }

        /// <summary>
        /// Fetches the whole journey for the stored candidate and requisition and searches every
        /// step for the task id. It returns null when the journey, its steps or the task is
        /// missing.
        /// </summary>
        private async Task<ChecklistTask> LoadTask(long taskId)
        {
            var candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
            var requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");
            var journey = await WebAPIService.Instance.GetAsync<Models.Journey>($"candidate/{candidateNumber}/requisition/{requisitionNumber}/journey/attachments");
            return journey?.Steps?.Where(s => s.Tasks != null).SelectMany(s => s.Tasks).FirstOrDefault(t => t.TaskId == taskId);
        }
        /// <summary>
        /// Gets the lat and long.
        /// </summary>
        /// <param name="candidate">The candidate.</param>
        /// <returns></returns>
        private async Task GetLatAndLong(Candidate candidate)
        {
            if (candidate.HealthScreening != null && !string.IsNullOrWhiteSpace(candidate.HealthScreening.Address))
            {
                Address = candidate.HealthScreening.Address;
                // Casting to Position? makes FirstOrDefault return null for an empty or null
                // result, instead of a default Position at 0,0.
                var position = (await new Geocoder().GetPositionsForAddressAsync(Address))?.Cast<Position?>().FirstOrDefault();
                if (position.HasValue)
                {
                    Position myPosition = new Position(position.Value.Latitude, position.Value.Longitude);
                    MyPosition = myPosition;
                    // Each successful call appends another pin, and earlier pins are not removed.
                    PinCollection.Add(new Pin
                    {
                        Position = myPosition,
                        Type = PinType.Generic,
                        Label = Address
                    });
                }
            }
        }

        /// <summary>
        /// Counts instructions flagged complete. If there is at least one, a completion that leaves
        /// all flagged sends "statusChanged" with the task id, and a non-completion sends
        /// "statusChangedToOpen". For example, with 3 of 3 flagged and isCompleted true the task
        /// message is sent. With none flagged, only the per-instruction message follows.
        /// </summary>
        private void UpdateTaskStatus(bool isCompleted, long instructionId)
        {
            var completedInstructions = Instructions.Where(i => i.InstructionStatus).ToList();

            if (completedInstructions.Count > 0)
            {
                if (Instructions.Count().Equals(completedInstructions.Count) & isCompleted)
                {
                    // All Instructions Completed
                    MessagingCenter.Send("Onboardme", "statusChanged", CurrentTask.Id);
                }
                else if (!isCompleted)
                {
                    // Open Instruction
                    MessagingCenter.Send("Onboardme", "statusChangedToOpen", CurrentTask.Id);
                }
            }

            // A per-instruction message is always sent with the instruction id, whether or not a
            // task-level message went out above.
            if (isCompleted)
                MessagingCenter.Send("Onboardme", "instructionChangedToCompleted", instructionId);
            else
                MessagingCenter.Send("Onboardme", "instructionChangedToOpen", instructionId);
        }
    }
}
