namespace VirtualTracker.Enums
{
    /// <summary>
    /// Status of a journey task; travels in JSON as its name ("Open", "Complete", ...).
    /// </summary>
    public enum TaskStatus
    {
        Locked,
        Open,
        Complete,
        Verifying
    }
}
