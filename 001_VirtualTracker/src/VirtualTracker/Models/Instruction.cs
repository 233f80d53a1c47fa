namespace VirtualTracker.Models
{
    /// <summary>
    /// An instruction of a task, as the API sends it. InstructionType: Checkbox, Information, Content, Link;
    /// InstructionTypeID 2 is a link.
    /// </summary>
    public class Instruction
    {
        public long InstructionId { get; set; }
        public long TaskId { get; set; }
        public string Title { get; set; }
        public string TitleUrl { get; set; }
        public string Description { get; set; }
        public string DescriptionUrl { get; set; }
        public string InstructionType { get; set; }
        public int InstructionTypeID { get; set; }
        public string Status { get; set; }
        public string TaskStatus { get; set; }
        public Attachment Attachment { get; set; }
        public TaskInstructionCheckbox[] TaskInstructionCheckboxes { get; set; }
    }
}
