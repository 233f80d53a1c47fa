using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A row of a list that expands and collapses under an arrow (support steps, facilities, digital access tools).
    /// </summary>
    public class ExpandableModel : BaseModel
    {
        private string _imageLogo = "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
        private bool _isExpanded;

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
    }
}
