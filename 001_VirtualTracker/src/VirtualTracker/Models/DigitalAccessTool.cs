/*
 * Models an access tool from the entitlements data, taking its expand and collapse state from
 * ExpandableModel.
 */
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A digital access entitlement (a tool the employee can use).
    /// </summary>
    public class DigitalAccessTool : ExpandableModel
    {
        private bool _isNew;

        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string DAToolDetailedDescription { get; set; }
        public string DAToolSetupStatusMessage { get; set; }

        [JsonIgnore]
        public bool IsNew
        {
            get { return _isNew; }
            // IsNew is view-only, skipped by Json.NET, and notifies bindings only when its value
            // changes.
            set { SetProperty(ref _isNew, value); }
        }
    }
}
