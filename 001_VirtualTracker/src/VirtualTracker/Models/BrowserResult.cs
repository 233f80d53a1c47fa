/*
 * Carries one settable response string as a result.
 */
namespace VirtualTracker.Models
{
    public class BrowserResult
    {
        public string Response { get; set; }
    }
}
