using Newtonsoft.Json;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A digital access entitlement (a tool the employee can use).
    /// </summary>
    public class DigitalAccessTool : BaseModel
    {
        private string _imageLogo = "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
        private bool _isExpanded;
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
            set { SetProperty(ref _isNew, value); }
        }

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
