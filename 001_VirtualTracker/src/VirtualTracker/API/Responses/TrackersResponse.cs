using System.Collections.Generic;

namespace VirtualTracker.API.Responses
{
    public class TrackersResponse
    {
        public List<Tracker> Trackers { get; set; } = new List<Tracker>();

        public class Tracker
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string PluginName { get; set; }
            public List<string> Controllers { get; set; } = new List<string>();
        }
    }
}
