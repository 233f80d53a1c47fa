using System.Collections.Generic;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The employee's entitlements, from identity/entitlements.
    /// </summary>
    public class Entitlement
    {
        public List<DigitalAccessTool> entitlements { get; set; }
    }
}
