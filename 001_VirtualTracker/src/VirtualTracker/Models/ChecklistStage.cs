/*
 * Models a journey step as the API sends it, plus presentation state (colours, icon, line and lock
 * flags) that Json.NET skips. Presentation properties go through SetProperty, so bindings refresh
 * only when a value actually changes. GetStepIconSource combines the step's status text with its
 * tasks' due dates to choose the status icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using VirtualTracker.Enums;
using TaskStatus = VirtualTracker.Enums.TaskStatus;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A step (stage) of the candidate's journey with its tasks.
    /// </summary>
    public class ChecklistStage : BaseModel
    {
        private string _index;
        /// <summary>
        /// These defaults match the White and PrimaryText hex values in ThemeHelper's table.
        /// </summary>
        private string _selectedColor = "#ffffff";
        private string _textColor = "#00338e";
        private string _stepIcon;
        private string _progressStatus;
        private bool _isLineVisible;
        private bool _isStartLine;
        private bool _isWhiteLock;
        private bool _isAvailable;
        private bool _isFirstDayStep;
        private bool _isLastStep;

        public long StepId { get; set; }
        public ChecklistStageEnum StageId { get; set; }
        public string StepName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Starts empty; if the API sets it to null, IsDueDateExpired treats that as no overdue
        /// tasks.
        /// </summary>
        public ObservableCollection<ChecklistTask> Tasks { get; set; } = new ObservableCollection<ChecklistTask>();

        /// <summary>
        /// Whether an open task of this step is past its due date.
        /// </summary>
        [JsonIgnore]
        public bool IsDueDateExpired => Tasks != null && Tasks.Any(t => t.TaskStatus == TaskStatus.Open && t.DueDate != default(DateTimeOffset) && t.DueDate < DateTimeOffset.Now);

        /// <summary>
        /// Index and the JsonIgnore properties below are view state, neither read from nor written
        /// to JSON.
        /// </summary>
        [JsonIgnore]
        public string Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value); }
        }

        [JsonIgnore]
        public string SelectedColor
        {
            get { return _selectedColor; }
            set { SetProperty(ref _selectedColor, value); }
        }

        [JsonIgnore]
        public string TextColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }

        [JsonIgnore]
        public string StepIcon
        {
            get { return _stepIcon; }
            set { SetProperty(ref _stepIcon, value); }
        }

        [JsonIgnore]
        public string ProgressStatus
        {
            get { return _progressStatus; }
            set { SetProperty(ref _progressStatus, value); }
        }

        [JsonIgnore]
        public bool IsLineVisible
        {
            get { return _isLineVisible; }
            set { SetProperty(ref _isLineVisible, value); }
        }

        [JsonIgnore]
        public bool IsStartLine
        {
            get { return _isStartLine; }
            set { SetProperty(ref _isStartLine, value); }
        }

        [JsonIgnore]
        public bool IsWhiteLock
        {
            get { return _isWhiteLock; }
            set { SetProperty(ref _isWhiteLock, value); }
        }

        /// <summary>
        /// Unlike its neighbours, IsAvailable has no JsonIgnore, so Json.NET reads and writes it
        /// along with the API fields.
        /// </summary>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { SetProperty(ref _isAvailable, value); }
        }

        [JsonIgnore]
        public bool IsFirstDayStep
        {
            get { return _isFirstDayStep; }
            set { SetProperty(ref _isFirstDayStep, value); }
        }

        [JsonIgnore]
        public bool IsLastStep
        {
            get { return _isLastStep; }
            set { SetProperty(ref _isLastStep, value); }
        }

        /// <summary>
        /// Icon of a step status; an open step with an overdue task shows the warning icon.
        /// </summary>
        public string GetStepIconSource(string status)
        {
            // Parsing ignores case; a null or unrecognised status gives an empty string instead of
            // an icon path.
            if (!Enum.TryParse(status, true, out StepStatus stepStatus))
            {
                return string.Empty;
            }
            // Alert always warns, while Open warns only when some task is Open, has a due date
            // set, and that date is before now, checked afresh on each call. E.g. status "open"
            // with an open task due an hour ago gives the warning icon.
            if (stepStatus == StepStatus.Alert || (stepStatus == StepStatus.Open && IsDueDateExpired))
            {
                return "resource://VirtualTracker.Resources.Icons.icon-status-icon-warning.svg";
            }
            // Locked and Complete get their own icons, and every other status, including Open with
            // nothing overdue, gets the empty icon.
            switch (stepStatus)
            {
                case StepStatus.Locked:
                    return "resource://VirtualTracker.Resources.Icons.task-status-locked-icon.svg";
                case StepStatus.Complete:
                    return "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                default:
                    return "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
            }
        }
    }
}
