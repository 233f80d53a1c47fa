/*
 * Carries one settable start URL string as an option.
 */
namespace VirtualTracker.Models
{
    public class BrowserOptions
    {
        public string StartUrl { get; set; }
    }
}
