// Stand-in for Plugin.LatestVersion: the store's latest is StoreVersion, else VIRTUALTRACKER_STORE_VERSION, else the installed "1.0.0".
using System;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }

        Task<string> GetLatestVersionNumber();

        Task<bool> IsUsingLatestVersion();

        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreVersionChecker();

        public static string InstalledVersion { get; set; } = "1.0.0";

        public static string StoreVersion { get; set; }

        class StoreVersionChecker : ILatestVersion
        {
            public string InstalledVersionNumber => InstalledVersion;

            public Task<string> GetLatestVersionNumber()
            {
                var latest = StoreVersion ?? Environment.GetEnvironmentVariable("VIRTUALTRACKER_STORE_VERSION");
                if (string.IsNullOrWhiteSpace(latest))
                    latest = InstalledVersion;
                if (!Version.TryParse(latest, out _))
                    throw new FormatException("The store reports an invalid version: " + latest);
                return Task.FromResult(latest.Trim());
            }

            public async Task<bool> IsUsingLatestVersion()
            {
                var latest = Version.Parse(await GetLatestVersionNumber());
                return Version.Parse(InstalledVersionNumber) >= latest;
            }

            /// <summary>
            /// This only prints a line and completes. The real call opens the app's page in the
            /// store.
            /// </summary>
            public Task OpenAppInStore()
            {
                Console.Out.WriteLine(">> store: open");
                return Task.CompletedTask;
            }
        }
    }
}

