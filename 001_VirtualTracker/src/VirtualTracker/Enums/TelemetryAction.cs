/*
 * Telemetry actions; as with any enum, renaming a member changes the text its ToString produces.
 */
namespace VirtualTracker.Enums
{
    public enum TelemetryAction
    {
        ScreenViewed,
        ExitScreen,
        StepTasksViewed,
        TaskInstructionsViewed,
        TaskInstructionDescriptionViewed,
        TaskInstructionCompleted,
        URLViewed,
        ExitURL,
        SupportStepDescriptionViewed,
        ClickedonCall,
        ClickedonEmail
    }
}
