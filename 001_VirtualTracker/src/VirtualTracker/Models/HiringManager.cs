using System.Linq;
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The candidate's hiring manager.
    /// </summary>
    public class HiringManager
    {
        public string EmployeeName { get; set; }
        public string WorkPhone { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Initials of the manager's name ("Jane Doe" → "JD").
        /// </summary>
        [JsonIgnore]
        public string ShortName => string.IsNullOrWhiteSpace(EmployeeName)
            ? null
            : string.Concat(EmployeeName.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));
    }
}
