using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Models;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Values that pages and view models hand each other.
    /// </summary>
    public static class AppUtilities
    {
        /// <summary>The signed-in candidate; an empty one until loaded, so error reports can always read it.</summary>
        public static Candidate Candidate { get; set; } = new Candidate();
        public static HiringManager HiringManager { get; set; }
        public static Location PrimaryFacilityLocation { get; set; }

        /// <summary>Index of the selected journey step; -1 when none is selected yet.</summary>
        public static int SelectedStageIndex { get; set; } = -1;
        public static ChecklistStage CurrentStep { get; set; }
        public static List<ChecklistStage> AllSteps { get; set; } = new List<ChecklistStage>();
        public static JourneyTask CurrentTask { get; set; }
        public static bool IsTaskTapped { get; set; }

        public static string InAppBrowserURL { get; set; }
        public static string InstructionTitle { get; set; }
        public static TelemetryEventName? EventName { get; set; }

        public static bool IsLoginNavigated { get; set; }
        public static bool IsConnectivityMessageDisplay { get; set; }
    }
}
