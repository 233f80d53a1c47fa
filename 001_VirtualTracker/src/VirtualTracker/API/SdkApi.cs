using System;
using System.Threading;
using System.Threading.Tasks;
using VirtualTracker.API.Model;
using VirtualTracker.Common;

namespace VirtualTracker.API
{
    public class SdkApi
    {
        public long TrackerId { get; set; }

        public async Task ReceiveSDKInstallationProgress(Func<SdkInstallationProgress, Task> onProgress, Func<Task> onTimeout, CancellationToken token)
        {
            var last = -1;
            while (!token.IsCancellationRequested)
            {
                var data = await WebAPIService.Instance.GetAsync<SdkInstallationProgress>($"trackers/{TrackerId}/progress");
                if (data != null && (data.Progress != last || data.Error != null))
                {
                    last = data.Progress;
                    await onProgress(data);
                }
                if (token.IsCancellationRequested)
                {
                    return;
                }
                try
                {
                    await Task.Delay(500, token);
                }
                catch (TaskCanceledException)
                {
                }
            }
            if (last != 12)
            {
                await onTimeout();
            }
        }
    }
}
