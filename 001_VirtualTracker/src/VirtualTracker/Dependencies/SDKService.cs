using Acr.UserDialogs;
using VirtualTracker.API.Model;
using VirtualTracker.Dependencies.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(VirtualTracker.Dependencies.SDKService))]
namespace VirtualTracker.Dependencies
{
    public class SDKService : ISDKService
    {
        public int Margin { get; private set; }
        public SdkInstallationProgress LastUpdate { get; private set; }

        public void RestoreLayoutToFitInstallationInstructions(int margin)
        {
            Margin = margin;
        }

        public void ProcessInstallationUpdate(SdkInstallationProgress data)
        {
            LastUpdate = data;
            UserDialogs.Instance.Toast(data.Error ?? $"SDK installation {data.Progress}/12");
        }
    }
}
