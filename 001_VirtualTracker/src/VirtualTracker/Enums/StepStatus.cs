namespace VirtualTracker.Enums
{
    /// <summary>
    /// Status of a journey step; travels in JSON as its name.
    /// </summary>
    public enum StepStatus
    {
        Locked,
        Open,
        Complete,
        Alert
    }
}
