/*
 * Loads the digital access tools the user is entitled to and drives a collapsible list of them.
 * LoadData first decides from a stored login count whether the welcome message shows. When an
 * employee id is stored, it then fetches entitlements, sorts them by name, and flags names missing
 * from the previously stored name list as new before overwriting that list. MoreCommand toggles
 * one tool's arrow icon and expanded state. IsAccessible and IsBusy are inherited state that the
 * page binds to.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Validation;
using VirtualTracker.Views;
using System.Windows.Input;
using Xamarin.Forms;
using System;

namespace VirtualTracker.ViewModels
{
    public class DigitalAccessViewModel : BaseViewModel
    {
        private bool _IsWelcomeMessageVisible;
        private ObservableCollection<DigitalAccessTool> _digitalAccessTools;
        private ICommand _moreCommand;

        public ObservableCollection<DigitalAccessTool> DigitalAccessTools
        {
            get => _digitalAccessTools;
            set
            {
                _digitalAccessTools = value;
                OnPropertyChanged(nameof(DigitalAccessTools));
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
        /// <summary>
        /// Created on first access and then cached, so bindings always get the same command
        /// instance; its parameter is the tool bound to the tapped row.
        /// </summary>
        public ICommand MoreCommand => _moreCommand ?? (_moreCommand = new Command<DigitalAccessTool>((digitalAccessTool) => MoreCommandExecuted(digitalAccessTool)));
        public DigitalAccessViewModel()
        {
            // Starts true, and LoadData can only turn it off, when no employee id is stored or no
            // entitlements come back.
            IsAccessible = true;
        }
        public async Task LoadData()
        {
            // Without connectivity nothing is loaded, and every property keeps its previous value.
            if (CheckNetworkConnectivity())
            {
                await WebAPIService.Instance.CheckTimeoutAsync();
                try
                {
                    // A missing or blank count shows the welcome message, as does a count of 3 or
                    // less; a count of 4 hides it. A non-numeric stored value makes
                    // Convert.ToInt32 throw, which lands in the catch below.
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
                    // Read before the new names are stored below, so it still holds the names from
                    // the previous load for comparison.
                    var values = LocalStorageHelper.GetValue(LocalStorageKeys.DataAccessTools);
                    if (string.IsNullOrWhiteSpace(employeeId))
                    {
                        IsAccessible = false;
                    }
                    else
                    {

                        IsBusy = true;
                        Entitlement entitlement = await WebAPIService.Instance.GetAsync<Entitlement>("identity/entitlements", "");
                        // A null response, a null list and an empty list all mark the page
                        // inaccessible rather than showing an empty list.
                        if (entitlement != null && entitlement.entitlements != null && entitlement.entitlements.Count > 0)
                        {
                            var list = entitlement?.entitlements.OrderBy(x => x.Name).ToList();
                            var n = list.Select(i => i.Name).ToList();
                            // Stored as one comma-joined string of names, which the next load
                            // splits back into a list.
                            await LocalStorageHelper.StoreValue(LocalStorageKeys.DataAccessTools, string.Join(",", n));
                            // On the first load nothing is stored yet, so no tool is flagged new.
                            // For example, stored "A,B" and fetched A, B, C flag only C.
                            if (!string.IsNullOrWhiteSpace(values))
                            {
                                var storedlist = values.Split(',').ToList();
                                foreach (var x in n.Except(storedlist))
                                {
                                    list.First(d => d.Name == x).IsNew = true;
                                }
                            }
                            DigitalAccessTools = new ObservableCollection<DigitalAccessTool>(list);
                        }
                        else
                        {
                            IsAccessible = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the block, whether request, parsing or storage, is reported
                    // to App Center with the candidate number and is not rethrown, so the page
                    // keeps whatever state it had reached.
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("DigitalAccessViewModel.LoadData", "Failed to load DigitalAccess Entitlements API");
                    properties.Add("CandidateNumber", Helpers.AppUtilities.Candidate.CandidateNumber);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
                finally
                {
                    // Runs on both success and failure, so the busy indicator is cleared whenever
                    // the connectivity check passed.
                    IsBusy = false;
                }
            }
        }
        void MoreCommandExecuted(DigitalAccessTool digitalAccessTool)
        {
            // Flips the icon between the down and up arrows, and any other value becomes the down
            // arrow. Expanded is then derived from the new icon, so it is true exactly when the up
            // arrow shows.
            digitalAccessTool.ImageLogo = digitalAccessTool.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? "resource://VirtualTracker.Resources.Icons.arrow_up.svg" : "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
            digitalAccessTool.IsExpanded = digitalAccessTool.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? false : true;
        }
    }
}
