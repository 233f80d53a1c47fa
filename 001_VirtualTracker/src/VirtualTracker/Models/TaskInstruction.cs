/*
 * An instruction as the instructions screen binds it: fields copied from the API record, plus
 * visibility flags and styling that the screen sets, most raising change notifications through
 * BaseModel.SetProperty. Status and InstructionStatus are two views of one field, and Description
 * feeds the Instruction alias, so those setters also raise the name that depends on them.
 */
using System;

namespace VirtualTracker.Models
{
    /// <summary>
    /// An instruction as the instructions screen shows it (built from an Instruction).
    /// </summary>
    public class TaskInstruction : BaseModel
    {
        private string _status;
        private string _description;
        private string _instructionType;
        private int _instructionTypeID;
        private string _imageLogo;
        private bool _isExpanded;
        private bool _isDescriptionVisible;
        private bool _isInstructionCheckboxVisible;
        private bool _isMapVisible;
        private bool _isCheckbackSoonVisible;
        private string _oneTimeBgBorderColor;

        public long InstructionId { get; set; }
        public long TaskId { get; set; }
        public string TaskStatus { get; set; }
        public string Title { get; set; }
        public string TitleUrl { get; set; }
        public string DescriptionUrl { get; set; }
        public Attachment Attachment { get; set; }
        public TaskInstructionCheckbox[] TaskInstructionCheckboxes { get; set; }
        public bool IsLinkVisible { get; set; }
        public bool IsHiringManagerFormVisible { get; set; }

        /// <summary>
        /// Both are computed from plain properties (Attachment, DescriptionUrl) that raise nothing,
        /// so these flags raise no change notification of their own.
        /// </summary>
        public bool IsAttachmentVisible => Attachment != null;

        public bool IsDescriptionUrlVisible => !string.IsNullOrWhiteSpace(DescriptionUrl);

        /// <summary>The instruction's text as the instruction templates show it (its description).</summary>
        public string Instruction => Description;

        /// <summary>
        /// A read-only alias of Title; Title raises no notifications, so neither does Label.
        /// </summary>
        public string Label => Title;

        /// <summary>
        /// "Open" or "Complete".
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                // When SetProperty reports a change, InstructionStatus is raised too, since it
                // reads this same field.
                if (SetProperty(ref _status, value))
                {
                    OnPropertyChanged(nameof(InstructionStatus));
                }
            }
        }

        /// <summary>
        /// Whether the instruction is complete (the same state as Status).
        /// </summary>
        public bool InstructionStatus
        {
            // The comparison ignores case, so "complete" or "COMPLETE" counts as done, while null,
            // "Open" or any other value reads false. Setting it writes "Complete" or "Open"
            // through Status's setter, which raises both names; e.g. a server value "complete"
            // reads true, and setting true then stores "Complete".
            get { return string.Equals(Status, "Complete", StringComparison.OrdinalIgnoreCase); }
            set { Status = value ? "Complete" : "Open"; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // A changed description also raises Instruction, the alias that the templates bind
                // to.
                if (SetProperty(ref _description, value))
                {
                    OnPropertyChanged(nameof(Instruction));
                }
            }
        }

        public string InstructionType
        {
            get { return _instructionType; }
            set { SetProperty(ref _instructionType, value); }
        }

        public int InstructionTypeID
        {
            get { return _instructionTypeID; }
            set { SetProperty(ref _instructionTypeID, value); }
        }

        public string ImageLogo
        {
            get { return _imageLogo; }
            set { SetProperty(ref _imageLogo, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        public bool IsDescriptionVisible
        {
            get { return _isDescriptionVisible; }
            set { SetProperty(ref _isDescriptionVisible, value); }
        }

        public bool IsInstructionCheckboxVisible
        {
            get { return _isInstructionCheckboxVisible; }
            set { SetProperty(ref _isInstructionCheckboxVisible, value); }
        }

        public bool IsMapVisible
        {
            get { return _isMapVisible; }
            set { SetProperty(ref _isMapVisible, value); }
        }

        public bool IsCheckbackSoonVisible
        {
            get { return _isCheckbackSoonVisible; }
            set { SetProperty(ref _isCheckbackSoonVisible, value); }
        }

        public string OneTimeBgBorderColor
        {
            get { return _oneTimeBgBorderColor; }
            set { SetProperty(ref _oneTimeBgBorderColor, value); }
        }
    }
}
