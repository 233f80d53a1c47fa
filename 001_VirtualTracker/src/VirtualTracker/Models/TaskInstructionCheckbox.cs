namespace VirtualTracker.Models
{
    /// <summary>
    /// A check item shown inside a content instruction.
    /// </summary>
    public class TaskInstructionCheckbox
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
