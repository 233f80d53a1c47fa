using System.Collections.Generic;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Names of the tasks that, once the candidate completes them, wait in Verifying until someone verifies them.
    /// </summary>
    public static class VerifyStateTasks
    {
        public static readonly List<string> TasksToBeInVerifyState = new List<string>
        {
            "Background Check",
            "Drug Screening",
            "Badge Verification"
        };
    }
}
