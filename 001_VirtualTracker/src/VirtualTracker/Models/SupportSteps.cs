using System.Collections.Generic;
using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A help step of the support screen with its contacts.
    /// </summary>
    public class SupportSteps : BaseModel
    {
        private string _imageLogo = "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
        private bool _isExpanded;
        private string _sortNumber;

        public string Title { get; set; }
        public string Information { get; set; }
        public List<SupportContact> Contacts { get; set; } = new List<SupportContact>();

        [JsonIgnore]
        public string ImageLogo
        {
            get { return _imageLogo; }
            set { SetProperty(ref _imageLogo, value); }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        [JsonIgnore]
        public string SortNumber
        {
            get { return _sortNumber; }
            set { SetProperty(ref _sortNumber, value); }
        }
    }
}
