/*
 * Status texts; Completed holds "Complete", not "Completed".
 */
namespace VirtualTracker.Models
{
    public static class Status
    {
        public const string Completed = "Complete";
        public const string Open = "Open";
    }
}
