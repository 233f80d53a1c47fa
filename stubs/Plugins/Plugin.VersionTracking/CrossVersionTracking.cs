// Stand-in for Plugin.VersionTracking (only its namespace is imported): the installed version.
namespace Plugin.VersionTracking
{
    public static class CrossVersionTracking
    {
        public static string CurrentVersion => Plugin.LatestVersion.CrossLatestVersion.InstalledVersion;
    }
}
