namespace VirtualTracker.Enums
{
    /// <summary>
    /// Kind of a notification; travels in JSON as its number.
    /// </summary>
    public enum NotificationType
    {
        ProximityCheckin = 4,
        FirstTask = 5,
        FirstStep = 6
    }
}
