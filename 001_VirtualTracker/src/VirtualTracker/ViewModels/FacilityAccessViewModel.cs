/*
 * Loads the facility locations tied to the stored employee and lets the user expand a location or
 * open it in the device's maps app. LoadData applies the same login-count rule for the welcome
 * message as the digital access page. It then fetches an Employee and binds its locations, and a
 * missing employee id or an empty result marks the page inaccessible. MoreCommand toggles a
 * location's arrow icon and expanded flag, while LocationCommand launches maps and copies the full
 * address to the clipboard.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Validation;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;

namespace VirtualTracker.ViewModels
{
    public class FacilityAccessViewModel : BaseViewModel
    {
        private ICommand _moreCommand;
        private bool _IsWelcomeMessageVisible;
        private ObservableCollection<Location> _facilitiesList;
        private ICommand _locationCommand;
        public FacilityAccessViewModel()
        {
            IsAccessible = true;
        }
        /// <summary>
        /// Created lazily and cached; its parameter is the bound Location.
        /// </summary>
        public ICommand MoreCommand => _moreCommand ?? (_moreCommand = new Command<Location>((location) => MoreCommandExecuted(location)));
        public ObservableCollection<Location> FacilitiesList
        {
            get => _facilitiesList;
            set
            {
                _facilitiesList = value;
                OnPropertyChanged(nameof(FacilitiesList));
            }
        }
        public bool IsWelcomeMessageVisible
        {
            get => _IsWelcomeMessageVisible;
            set
            {
                _IsWelcomeMessageVisible = value;
                OnPropertyChanged(nameof(IsWelcomeMessageVisible));
            }
        }
        [Obsolete]
        public ICommand LocationCommand => _locationCommand ?? (_locationCommand = new Command<Location>((location) => LocationCommandExecuted(location)));
        [Obsolete]
        private async void LocationCommandExecuted(Location locationDetails)
        {
            // Proceeds when at least one of name, first address line or display address is set,
            // yet the maps query and the clipboard always use FullLocation.
            if (locationDetails.Name != null || locationDetails.Address1 != null || locationDetails.DisplayAddress != null)
            {
                // iOS gets an Apple Maps query with spaces turned into plus signs, and Android
                // gets a geo URI for whichever maps app handles it. Other platforms launch nothing
                // but still copy the address.
                if (Device.RuntimePlatform == "iOS")
                {
                    await Launcher.OpenAsync(new Uri("http://maps.apple.com/?q=" + locationDetails.FullLocation.Replace(' ', '+')));
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    await Launcher.OpenAsync(new Uri("geo:0,0?q=" + locationDetails.FullLocation));
                }
                // The copy happens on every platform, after any launch has completed.
                await Clipboard.SetTextAsync(locationDetails.FullLocation);
                if (Clipboard.HasText)
                {
                    await Clipboard.GetTextAsync();
                }
            }
        }

        public async Task LoadData()
        {
            // There is no exception handling here, so a non-numeric stored login count or a
            // failing request propagates to the caller of LoadData.
            if (WebAPIService.Instance.IsConnectionAvailable())
            {
                // A blank count or one of 3 or less shows the welcome message, and 4 or more hides
                // it.
                if (!String.IsNullOrWhiteSpace(LocalStorageHelper.GetValue("logincount")))
                {
                    if (Convert.ToInt32(LocalStorageHelper.GetValue("logincount")) > 3)
                    {
                        IsWelcomeMessageVisible = false;
                    }
                    else
                    {
                        IsWelcomeMessageVisible = true;
                    }
                }
                else
                {
                    IsWelcomeMessageVisible = true;
                }
                string employeeId = LocalStorageHelper.GetValue(LocalStorageKeys.EmployeeId);
                if (string.IsNullOrWhiteSpace(employeeId))
                {
                    IsAccessible = false;
                }
                else
                {
                    // IsBusy covers only the request itself and is cleared before the result is
                    // inspected.
                    IsBusy = true;
                    Employee employee = await WebAPIService.Instance.GetAsync<Employee>(string.Format("identity/", employeeId), "");
                    IsBusy = false;
                    // A null employee, a null list and an empty list all mark the page
                    // inaccessible.
                    if (employee != null && employee.locations != null && employee.locations.Count > 0)
                    {
                        FacilitiesList = new ObservableCollection<Location>(employee.locations);
                    }
                    else
                    {
                        IsAccessible = false;
                    }
                }
            }
        }
        void MoreCommandExecuted(Location location)
        {
            // Same toggle as on the digital access page: the icon flips, and expanded is true
            // exactly when the up arrow shows.
            location.ImageLogo = location.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? "resource://VirtualTracker.Resources.Icons.arrow_up.svg" : "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
            location.IsExpanded = location.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? false : true;
        }
    }
}
