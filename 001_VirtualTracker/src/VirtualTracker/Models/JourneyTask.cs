/*
 * A task as the journey list binds it: plain data properties, change-notifying Status and Icon
 * whose setters go through BaseModel.SetProperty, and read-only aliases that the templates bind
 * to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A task as the journey screen shows it (built from a ChecklistTask).
    /// </summary>
    public class JourneyTask : BaseModel
    {
        private string _status;
        private string _icon;

        public long Id { get; set; }
        public long StepId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTimeOffset DueDate { get; set; }
        public string DueDateString { get; set; }
        public string DisplayDate { get; set; }
        public string ReadTime { get; set; }
        public ObservableCollection<TaskInstruction> Instructions { get; set; } = new ObservableCollection<TaskInstruction>();
        public string CandidateName { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public string DurationColor { get; set; }

        public string Status
        {
            get { return _status; }
            set
            {
                // When SetProperty reports a change, TaskStatus is raised as well, because it only
                // reads Status and has no field or notification of its own.
                if (SetProperty(ref _status, value))
                {
                    OnPropertyChanged(nameof(TaskStatus));
                }
            }
        }

        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public string TaskStatus => Status;

        public string DueTime => DueDateString;

        public string DurationDisplayText => ReadTime;

        /// <summary>
        /// False when Instructions is null or empty, and true once any instruction has an
        /// attachment; being computed, it raises no change when instructions are added.
        /// </summary>
        public bool HasAttachment => Instructions != null && Instructions.Any(i => i.Attachment != null);
    }
}
