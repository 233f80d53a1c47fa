using System.Collections.Generic;
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A help step of the support screen with its contacts.
    /// </summary>
    public class SupportSteps : ExpandableModel
    {
        private string _sortNumber;

        public string Title { get; set; }
        public string Information { get; set; }
        public List<SupportContact> Contacts { get; set; } = new List<SupportContact>();

        [JsonIgnore]
        public string SortNumber
        {
            get { return _sortNumber; }
            set { SetProperty(ref _sortNumber, value); }
        }
    }
}
