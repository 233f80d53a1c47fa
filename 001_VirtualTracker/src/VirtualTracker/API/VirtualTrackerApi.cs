using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VirtualTracker.API.Model;
using VirtualTracker.API.Responses;
using VirtualTracker.Common;

namespace VirtualTracker.API
{
    public class VirtualTrackerApi
    {
        public static VirtualTrackerApi Instance { get; } = new VirtualTrackerApi();

        public SdkApi SDK { get; } = new SdkApi();

        public bool IsConnected { get; private set; }

        public Task<TrackersResponse> GetTrackers()
        {
            return WebAPIService.Instance.GetAsync<TrackersResponse>("trackers");
        }

        public async Task UpdateTrackerStatus(TrackersResponse.Tracker tracker, List<int> controllers, bool reset)
        {
            var request = new TrackerStatusRequest { Controllers = controllers, Reset = reset };
            if (!await WebAPIService.Instance.PutAsync<bool, TrackerStatusRequest>($"trackers/{tracker.Id}/status", request))
            {
                throw new TimeoutException($"Tracker {tracker.Name} did not answer.");
            }
            SDK.TrackerId = tracker.Id;
        }

        public void EnsureConnected()
        {
            IsConnected = WebAPIService.Instance.IsConnectionAvailable();
        }
    }
}
