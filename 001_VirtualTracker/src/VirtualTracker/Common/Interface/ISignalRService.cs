using System.Threading.Tasks;

namespace VirtualTracker.Common.Interface
{
    /// <summary>
    /// Live task status changes from the server's hub.
    /// </summary>
    public interface ISignalRService
    {
        bool IsConnected { get; }
        Task ConnectAsync();
        Task DisconnectAsync();
    }
}
