using System;
using VirtualTracker.Common;
using TaskStatus = VirtualTracker.Enums.TaskStatus;

namespace VirtualTracker.Validation
{
    /// <summary>
    /// The due-date warning rule: an open task whose due date is past or within AppConstant.DueDateWarningDays days.
    /// Completed, verifying and locked tasks, and tasks without a due date, never warn.
    /// </summary>
    public static class DueDateValidator
    {
        public static bool IsDueDateWarning(DateTimeOffset dueDate, string taskName, string status, DateTimeOffset now)
        {
            if (dueDate == default(DateTimeOffset))
            {
                return false;
            }
            if (!Enum.TryParse(status, true, out TaskStatus taskStatus) || taskStatus != TaskStatus.Open)
            {
                return false;
            }
            return dueDate.Date <= now.Date.AddDays(AppConstant.DueDateWarningDays);
        }
    }
}
