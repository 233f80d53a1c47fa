/*
 * The app's colour themes, with a single member numbered 0.
 */
namespace VirtualTracker.Enums
{
    public enum Theme
    {
        ProvidenceBlue
    }
}
