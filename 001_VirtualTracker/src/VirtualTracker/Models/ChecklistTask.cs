/*
 * Models a step's task as the API sends it, with view-only fields that Json.NET skips. Status
 * holds the raw text and TaskStatus parses it, so the setter announces both names when the text
 * changes.
 */
using System;
using Newtonsoft.Json;
using TaskStatus = VirtualTracker.Enums.TaskStatus;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A task of a journey step, as the API sends it.
    /// </summary>
    public class ChecklistTask : BaseModel
    {
        private string _status;
        private string _taskIcon;
        private bool _isLastItem;

        public long TaskId { get; set; }
        public long StepId { get; set; }
        public string TaskName { get; set; }
        public string Description { get; set; }
        public DateTimeOffset DueDate { get; set; }
        public string ReadTime { get; set; }
        public int SortOrder { get; set; }
        public Instruction[] Instructions { get; set; }

        /// <summary>
        /// TaskDueDate is kept separately from DueDate and is not filled from it here.
        /// </summary>
        [JsonIgnore]
        public DateTime TaskDueDate { get; set; }

        /// <summary>
        /// Plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        [JsonIgnore]
        public bool IsAvailable { get; set; }

        public string Status
        {
            get { return _status; }
            set
            {
                if (SetProperty(ref _status, value))
                {
                    // TaskStatus is computed from Status and has no setter, so this extra
                    // notification is what refreshes bindings to it.
                    OnPropertyChanged(nameof(TaskStatus));
                }
            }
        }

        /// <summary>
        /// Status as the enum (Open when the status is missing or unknown).
        /// </summary>
        [JsonIgnore]
        public TaskStatus TaskStatus => Enum.TryParse(Status, true, out TaskStatus status) ? status : TaskStatus.Open;

        [JsonIgnore]
        public string TaskIcon
        {
            get { return _taskIcon; }
            set { SetProperty(ref _taskIcon, value); }
        }

        [JsonIgnore]
        public bool IsLastItem
        {
            get { return _isLastItem; }
            set { SetProperty(ref _isLastItem, value); }
        }
    }
}
