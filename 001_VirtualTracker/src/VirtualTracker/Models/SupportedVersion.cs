namespace VirtualTracker.Models
{
    /// <summary>
    /// Whether an installed app version is still supported, from configuration/{platform}/{version}/support.
    /// </summary>
    public class SupportedVersion
    {
        public string Platform { get; set; }
        public string Version { get; set; }
        public bool IsSupported { get; set; }
    }
}
