namespace VirtualTracker.Enums
{
    /// <summary>
    /// Milestone numbers sent as the type of the candidate's notification flag update; same numbers as NotificationType.
    /// </summary>
    public enum FirstPositiuon
    {
        FirstStepComplete = 6
    }
}
