/*
 * Support screen data as the API returns it: contact details, hiring manager and help steps.
 */
using System.Collections.Generic;

namespace VirtualTracker.Models
{
    /// <summary>
    /// Support data of the candidate's journey, from candidate/{candidateNumber}/requisition/{requisitionNumber}/journey/support.
    /// </summary>
    public class Support
    {
        public string Description { get; set; }
        public string SupportName { get; set; }
        public string SupportPhone { get; set; }
        public string SupportEmail { get; set; }
        public string Information { get; set; }
        public HiringManager HiringManager { get; set; }
        /// <summary>
        /// Starts as an empty list, so it can be enumerated even when the JSON omits Steps.
        /// </summary>
        public List<SupportSteps> Steps { get; set; } = new List<SupportSteps>();
    }
}
