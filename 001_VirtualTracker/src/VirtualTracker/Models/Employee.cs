using System.Collections.Generic;

namespace VirtualTracker.Models
{
    /// <summary>
    /// The signed-in employee's identity, from identity/.
    /// </summary>
    public class Employee
    {
        public string EmployeeId { get; set; }
        public string Name { get; set; }
        public List<Location> locations { get; set; }
    }
}
