using System.Collections.Generic;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The candidate's journey, from candidate/{candidateNumber}/requisition/{requisitionNumber}/journey/attachments.
    /// </summary>
    public class Journey
    {
        public HiringManager HiringManager { get; set; }
        public List<ChecklistStage> Steps { get; set; }
    }
}
