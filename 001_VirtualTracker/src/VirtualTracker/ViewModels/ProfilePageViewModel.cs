/*
 * Loads the profile screen: the candidate's name, digital access tools sorted by name, and the
 * facilities the employee can use, each taken from its own API call in turn; it returns early when
 * offline.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Models;

namespace VirtualTracker.ViewModels
{
    public class ProfilePageViewModel : BaseViewModel
    {
        private ObservableCollection<DigitalAccessTool> _digitalAccessTools;
        private ObservableCollection<Location> _facilitiesList;

        public ObservableCollection<DigitalAccessTool> DigitalAccessTools
        {
            get => _digitalAccessTools;
            set
            {
                _digitalAccessTools = value;
                OnPropertyChanged(nameof(DigitalAccessTools));
            }
        }

        public ObservableCollection<Location> FacilitiesList
        {
            get => _facilitiesList;
            set
            {
                _facilitiesList = value;
                OnPropertyChanged(nameof(FacilitiesList));
            }
        }

        public string FullName => CandidateData == null ? null : $"{CandidateData.FirstName} {CandidateData.LastName}";

        public async Task LoadData()
        {
            if (!CheckNetworkConnectivity())
                return;
            await WebAPIService.Instance.CheckTimeoutAsync();
            await LoadCandidateData(false);
            // FullName is computed from CandidateData, so it is raised by hand after loading; it
            // gives null without a candidate, and a name with a stray space when one part is null,
            // e.g. "Ann" and null give "Ann ".
            OnPropertyChanged(nameof(FullName));
            if (CandidateData != null)
                AppUtilities.Candidate = CandidateData;
            var entitlement = await WebAPIService.Instance.GetAsync<Entitlement>("identity/entitlements");
            // A missing response or list yields an empty collection, never null, so the bound
            // lists always get a collection after loading.
            DigitalAccessTools = new ObservableCollection<DigitalAccessTool>(entitlement?.entitlements?.OrderBy(x => x.Name) ?? Enumerable.Empty<DigitalAccessTool>());
            var employee = await WebAPIService.Instance.GetAsync<Employee>("identity/");
            FacilitiesList = new ObservableCollection<Location>(employee?.locations ?? Enumerable.Empty<Location>());
        }
    }
}
