/*
 * Holds the candidate's identity, role, start date and health screening as plain properties; only
 * EstimatedStartDateString notifies bindings when it changes.
 */
using System;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The signed-in candidate, from candidate/{candidateNumber}/requisition/{requisitionNumber}.
    /// </summary>
    public class Candidate : BaseModel
    {
        private string _estimatedStartDateString;

        public long CandidateId { get; set; }
        public string CandidateNumber { get; set; }
        public string RequisitionNumber { get; set; }
        public string EmployeeId { get; set; }
        public int RoleId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobCodeToDisplay { get; set; }
        /// <summary>
        /// Setting EstimatedStartDate neither updates EstimatedStartDateString nor raises a change
        /// event, because the two are stored separately.
        /// </summary>
        public DateTime EstimatedStartDate { get; set; }
        public bool IsFirstTaskCompleted { get; set; }
        public bool IsFirstStepCompleted { get; set; }
        public HealthScreening HealthScreening { get; set; }

        public string EstimatedStartDateString
        {
            get { return _estimatedStartDateString; }
            // SetProperty raises PropertyChanged only when the new text differs from the stored
            // one.
            set { SetProperty(ref _estimatedStartDateString, value); }
        }
    }
}
