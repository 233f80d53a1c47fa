/*
 * Holds the screening address and an optional appointment time, with read-only text parts of that
 * time for display.
 */
using System;
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The candidate's health screening appointment.
    /// </summary>
    public class HealthScreening
    {
        public string Address { get; set; }
        public DateTime? AppointmentDate { get; set; }

        /// <summary>
        /// All four text parts are null when AppointmentDate is null, and they use the current
        /// culture's day and month names and AM/PM designator.
        /// </summary>
        [JsonIgnore]
        public string AppointmentDayText => AppointmentDate?.ToString("dddd");

        [JsonIgnore]
        public string AppointmentDateMonth => AppointmentDate?.ToString("MMM");

        [JsonIgnore]
        public string AppointmentDateText => AppointmentDate?.ToString("dd");

        [JsonIgnore]
        public string AppointmentTimeText => AppointmentDate?.ToString("h:mm tt");

        public override string ToString()
        {
            return Address;
        }
    }
}
