namespace VirtualTracker.API.Model
{
    public class SdkInstallationProgress
    {
        public int Progress { get; set; }
        public string Error { get; set; }
    }
}
