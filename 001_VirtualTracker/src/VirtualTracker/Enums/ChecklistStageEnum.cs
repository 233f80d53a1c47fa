/*
 * Numbers the onboarding checklist's five stages, starting at 1.
 */
namespace VirtualTracker.Enums
{
    public enum ChecklistStageEnum
    {
        OfferLetter = 1,
        Screening = 2,
        Credentialing = 3,
        Access = 4,
        Orientation = 5
    }
}
