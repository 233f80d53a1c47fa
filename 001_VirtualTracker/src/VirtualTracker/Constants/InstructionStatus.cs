namespace VirtualTracker.Constants
{
    public enum InstructionStatus
    {
        NotCompleted,
        Completed
    }
}
