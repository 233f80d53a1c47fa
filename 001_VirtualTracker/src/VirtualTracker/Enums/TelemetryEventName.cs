/*
 * Telemetry event names; each member's name is its text form.
 */
namespace VirtualTracker.Enums
{
    public enum TelemetryEventName
    {
        Step,
        Task,
        TaskInstruction,
        TaskInstructions,
        URLView,
        Support,
        Notifications,
        Profile,
        DigitalAccess,
        FacilityAccess
    }
}
