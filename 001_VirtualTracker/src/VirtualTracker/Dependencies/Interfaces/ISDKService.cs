using VirtualTracker.API.Model;

namespace VirtualTracker.Dependencies.Interfaces
{
    public interface ISDKService
    {
        void RestoreLayoutToFitInstallationInstructions(int margin);
        void ProcessInstallationUpdate(SdkInstallationProgress data);
    }
}
