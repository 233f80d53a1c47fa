using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using VirtualTracker.Common.Interface;
using VirtualTracker.Helpers;
using Xamarin.Forms;

namespace VirtualTracker.Common
{
    /// <summary>
    /// Connects to the hub at AppConstant.HubURI with the signed-in token. A task that someone else (the hiring manager or an
    /// admin) set back to Open (TaskStatusChanged(taskId, "Open")) is passed on as the journey screens' "statusChangedToOpen"
    /// message; completions are not passed on, since the app sends "statusChanged" itself when the candidate completes a task.
    /// </summary>
    public class SignalRService : ISignalRService
    {
        private readonly IHubConnectionBuilder _builder;
        private HubConnection _connection;

        public SignalRService(IHubConnectionBuilder builder)
        {
            _builder = builder;
        }

        public bool IsConnected => _connection?.State == HubConnectionState.Connected;

        public async Task ConnectAsync()
        {
            if (_connection == null)
            {
                _connection = _builder
                    .WithUrl(AppConstant.HubURI, options => options.AccessTokenProvider = () => Task.FromResult(LocalStorageHelper.GetValue(LocalStorageKeys.AccessToken)))
                    .WithAutomaticReconnect()
                    .Build();
                _connection.On<long, string>("TaskStatusChanged", (taskId, status) =>
                {
                    if (status == "Open")
                    {
                        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send("Onboardme", "statusChangedToOpen", taskId));
                    }
                });
            }
            if (_connection.State == HubConnectionState.Disconnected)
            {
                await _connection.StartAsync();
            }
        }

        public async Task DisconnectAsync()
        {
            if (_connection != null && _connection.State != HubConnectionState.Disconnected)
            {
                await _connection.StopAsync();
            }
        }
    }
}
