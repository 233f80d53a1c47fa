/*
 * Names the checklist tasks, numbered from 0 in declaration order.
 */
namespace VirtualTracker.Enums
{
    public enum ChecklistTaskEnum
    {
        ReviewOrderAndCompensation,
        BackgroundCheck,
        DrugScreening,
        HealthScreening
    }
}
