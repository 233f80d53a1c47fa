using System.Collections.Generic;

namespace VirtualTracker.API.Model
{
    public class TrackerStatusRequest
    {
        public List<int> Controllers { get; set; }
        public bool Reset { get; set; }
    }
}
