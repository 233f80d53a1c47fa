namespace VirtualTracker.API.Model
{
    public class TrackerTarget
    {
        public string PluginName { get; set; }
        public object Details { get; set; }
    }
}
