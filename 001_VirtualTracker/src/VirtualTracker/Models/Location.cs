/*
 * A location record from the API, with a display string built from its name and address parts.
 */
using System.Linq;
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A facility the employee has access to (also called Facility).
    /// </summary>
    public class Location : ExpandableModel
    {
        public long LocationId { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string DisplayAddress { get; set; }
        public string Description { get; set; }
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Blank or null parts are skipped before joining, e.g. "North", blank, "Main St" gives
        /// "North, Main St"; JsonIgnore keeps it out of JSON.
        /// </summary>
        [JsonIgnore]
        public string FullLocation => string.Join(", ", new[] { Name, Address1, DisplayAddress }.Where(p => !string.IsNullOrWhiteSpace(p)));
    }
}
