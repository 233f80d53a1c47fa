/*
 * Backs the support screen: LoadSupportData checks connectivity and the session, then LoadData
 * fetches the candidate's support journey, numbers its steps and publishes it through SupportData
 * while keeping expanded steps open across reloads. The cached commands handle user actions:
 * expanding a step, pushing its detail page, dialing a number and emailing a contact.
 * MoreCommandExecuted is used both by the command and by the reload, so expansion state always
 * follows the step's arrow icon. Failures are sent to App Center and either swallowed or answered
 * with an alert.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using static VirtualTracker.Helpers.EventHelpers;

namespace VirtualTracker.ViewModels
{
    public class SupportViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for SupportData; set only through the property so the view is notified.
        /// </summary>
        private Support _supporttData;

        private ICommand _moreCommand;

        private ICommand _phoneCall;

        private ICommand _emailCommand;

        public SupportViewModel()
        {
            //Nothing to do
        }

        public SupportViewModel(INavigation navigation) : this()
        {
            _navigation = navigation;
        }

        /// <summary>
        /// Null after Dispose or when the parameterless constructor is used, which turns
        /// DetailCommand into a no-op.
        /// </summary>
        private INavigation _navigation;

        private ICommand _detailCommand;

        /// <summary>
        /// Created on first read and cached. Pushes the detail page without animation, and ignores
        /// the call when the step is null or navigation has been cleared.
        /// </summary>
        public ICommand DetailCommand => _detailCommand ?? (_detailCommand = new Command<SupportSteps>(async step =>
        {
            if (_navigation != null && step != null)
                await _navigation.PushAsync(new Views.SupportDetailPage(step), false);
        }));

        /// <summary>
        /// Only drops the navigation reference so later detail taps do nothing; the other commands
        /// still work.
        /// </summary>
        public void Dispose()
        {
            _navigation = null;
        }

        public Support SupportData
        {
            get => _supporttData;
            // Raises change notification on every assignment, even when the same object or null is
            // set again.
            set
            {
                _supporttData = value;
                OnPropertyChanged(nameof(SupportData));
            }
        }

        public ICommand PhoneCall => _phoneCall ?? (_phoneCall = new Command<string>(number => { PlacePhoneCall(number); }));

        public ICommand MoreCommand => _moreCommand ?? (_moreCommand = new Command<SupportSteps>(step => { MoreCommandExecuted(step); }));

        [Obsolete]
        public ICommand EmailCommand => _emailCommand ?? (_emailCommand = new Command<SupportContact>(step => { EmailCommandExecuted(step); }));

        /// <summary>
        /// Contacts whose Email is null are ignored entirely. A contact titled "OnboardMe" gets a
        /// composed message with the label subject and body; any other contact opens a mailto link.
        /// The address is then copied to the clipboard in both cases.
        /// </summary>
        private async void EmailCommandExecuted(SupportContact contactDetails)
        {
            if (contactDetails.Email != null)
            {
                //Telemetry - start
                Dictionary<string, string> properties = new Dictionary<string, string> {
                    {"Email", contactDetails.Email }
                };
                EventHelpers.TrackEvent(TelemetryEventName.Support, TelemetryAction.ClickedonEmail, properties);
                //Telemetry - End
                if (contactDetails.Title == "OnboardMe")
                {
                    var to = new List<string>
                        {
                            contactDetails.Email
                        };

                    await SendEmail(Resources.Labels.EmailSubject, Resources.Labels.EmailBody, to);
                }
                else
                {
                    await Launcher.OpenAsync(new Uri("mailto:" + contactDetails.Email));
                }
                await Clipboard.SetTextAsync(contactDetails.Email);
                if (Clipboard.HasText)
                {
                    await Clipboard.GetTextAsync();
                }
            }
        }

        /// <summary>
        /// Flips the arrow icon and then derives IsExpanded from the new icon, so the icon is the
        /// source of truth: an icon other than the down arrow becomes the down arrow and collapses
        /// the step. Telemetry is recorded only when the step ends up expanded.
        /// </summary>
        private void MoreCommandExecuted(SupportSteps stepDetails)
        {
            stepDetails.ImageLogo = stepDetails.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? "resource://VirtualTracker.Resources.Icons.arrow_up.svg" : "resource://VirtualTracker.Resources.Icons.arrow_down.svg";
            stepDetails.IsExpanded = stepDetails.ImageLogo == "resource://VirtualTracker.Resources.Icons.arrow_down.svg" ? false : true;
            if (stepDetails.IsExpanded)
            {
                //Telemetry - start
                Dictionary<string, string> properties = new Dictionary<string, string> {
                {"StepName", stepDetails?.Title }
            };
                EventHelpers.TrackEvent(TelemetryEventName.Support, TelemetryAction.SupportStepDescriptionViewed, properties);
                //Telemetry - End
            }
        }

        /// <summary>
        /// Posts to the UI thread so it can be called from the catch blocks on any thread. The
        /// alert task is not awaited, so this returns before the user dismisses it.
        /// </summary>
        public void InvalidPhoneAlert()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(Resources.Labels.HMPhoneOopsTitle, Resources.Labels.PhoneNumberInvalidMessage, Resources.Labels.Ok);
            });
        }

        /// <summary>
        /// try to open the phone client app and allow the user to call the given number.
        /// </summary>
        /// <param name="number"></param>
        public void PlacePhoneCall(string number)
        {
            try
            {
                // Keeps only digits, then strips leading zeros and then leading ones, in that
                // order. For example "01 234 567 8901" becomes "012345678901", then "12345678901",
                // then "2345678901", ten digits, which is accepted. A null number makes
                // Regex.Replace throw, which ends in the general catch.
                string dialNumber = Regex.Replace(number, "[^0-9]", "").TrimStart('0').TrimStart('1');
                // Only 10 to 14 digits reach the dialer; anything else gets the invalid-number
                // alert instead.
                if (!string.IsNullOrWhiteSpace(dialNumber) && dialNumber.Length >= 10 && dialNumber.Length <= 14)
                {
                    PhoneDialer.Open(dialNumber);
                    Dictionary<string, string> properties = new Dictionary<string, string> {
                        {"MobileNumber", dialNumber }
                    };
                    EventHelpers.TrackEvent(TelemetryEventName.Support, TelemetryAction.ClickedonCall, properties);
                }
                else
                {
                    InvalidPhoneAlert();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("SupportViewModel.PlacePhoneCall", "Phone Dialer is not being supported on this device - " + number);
                properties.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(fnsEx, properties);
                InvalidPhoneAlert();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("SupportViewModel.PlacePhoneCall", "Failed to place phone call as it's in invalid dial format - " + number);
                properties.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                InvalidPhoneAlert();
            }
        }

        /// <summary>
        /// Load support Data
        /// </summary>
        /// <returns></returns>
        public async Task LoadSupportData()
        {
            // Offline calls do nothing and leave the current SupportData in place. Online, the
            // timeout check runs before the fetch.
            if (CheckNetworkConnectivity())
            {
                //Call tick validation api
                await WebAPIService.Instance.CheckTimeoutAsync();
                await LoadData();
            }
        }

        /// <summary>
        /// Get support details from the API
        /// </summary>
        /// <returns></returns>
        public async Task LoadData()
        {
            // Attempt to load data from the API
            try
            {
                // Cleared in the finally block, so the busy flag resets even when the fetch
                // throws.
                IsBusy = true;

                // Load candidate data from cache or fresh from the API
                await LoadCandidateData(false);

                // If either stored value is empty, the fetch is skipped and SupportData keeps its
                // old value.
                string candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");

                // Get the journey data if the candidate number and the requisition number are available
                if (!string.IsNullOrEmpty(candidateNumber) && !string.IsNullOrEmpty(requisitionNumber))
                {
                    // Expanded steps are remembered by title, so a step counts as the same step
                    // across reloads only if its title matches.
                    List<string> currentExpandedStepTitles = new List<string>();
                    // Get all the steps that are currently expanded before getting the model from the API
                    if (SupportData != null)
                    {
                        foreach (var step in SupportData.Steps)
                        {
                            if (step.IsExpanded)
                            {
                                currentExpandedStepTitles.Add(step.Title);
                            }
                        }
                    }

                    var newSupportData = await WebAPIService.Instance.GetAsync<Support>(string.Format("candidate/{0}/requisition/{1}/journey/support", candidateNumber, requisitionNumber), "");

                    // A null response skips numbering, but it is still assigned below, which
                    // clears SupportData.
                    if (newSupportData != null)
                    {
                        // Assign a sequential sort number for each step
                        int i = 1;
                        foreach (var step in newSupportData.Steps)
                        {
                            // Setting the previously expanded stepsa to be expanded
                            if (currentExpandedStepTitles.Count > 0 && currentExpandedStepTitles.Contains(step.Title))
                            {
                                // Reuses the toggle, which flips whatever icon the fresh step
                                // arrived with and also records expansion telemetry again for each
                                // restored step.
                                MoreCommandExecuted(step);
                            }
                            // Produces display labels "1.", "2.", and so on in response order.
                            step.SortNumber = i.ToString() + ".";
                            i++;
                        }
                    }
                    // Once the new client loaded with the new steps, the previously expanded steps will be expanded
                    SupportData = newSupportData;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in LoadCandidateData, is logged and swallowed, so callers
                // cannot tell a failed load from a successful one.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// To send Email to SMEs
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="recipients"></param>
        /// <returns></returns>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            // Both catches log and swallow, so the caller never learns whether the composer
            // opened.
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // Some other exception occurred
            }
        }
    }
}
