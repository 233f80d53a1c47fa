// Stand-in for Plugin.VersionTracking: the project only imports its namespace; the installed version is the app's, "1.0.0".
namespace Plugin.VersionTracking
{
    public static class CrossVersionTracking
    {
        public static string CurrentVersion => Plugin.LatestVersion.CrossLatestVersion.InstalledVersion;
    }
}
