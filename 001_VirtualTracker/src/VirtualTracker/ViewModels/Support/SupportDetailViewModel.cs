/*
 * View model for a support detail screen that holds one SupportSteps object for binding and
 * exposes a phone command and an email command. The phone command reduces a number to digits,
 * strips leading zeros and ones, and checks its length. It then either opens the dialer and logs
 * telemetry or shows an alert. The email command logs telemetry and opens either a prefilled email
 * composer or a mailto link, depending on the contact's Title, and then copies the address to the
 * clipboard. Dialing failures and SendEmail failures are reported to App Center Crashes rather
 * than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    public class SupporDetailViewModel : BaseViewModel
    {
        private SupportSteps _supporttData;

        public SupporDetailViewModel(SupportSteps supportSteps)
        {
            _supporttData = supportSteps;

        }

        /// <summary>
        /// Gets or sets the data to bind to list.
        /// </summary>
        public SupportSteps SupportData
        {
            get { return _supporttData; }
            set
            {
                _supporttData = value;
                // The string passed must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("SupportData");
            }
        }
        #region Commands

        /// <summary>
        /// Backing fields for the commands, created on first access and reused afterwards.
        /// </summary>
        private ICommand _phoneCall;
        private ICommand _emailCommand;
        /// <summary>
        /// Placephonecall command to allow the user to call the number associated to hte support menu item
        /// </summary>
        public ICommand PhoneCall =>
            _phoneCall ?? (_phoneCall = new Command<string>((number) =>
            {
                PlacePhoneCall(number);
            }));

        public ICommand EmailCommand
        {
            get
            {
                return _emailCommand ?? (_emailCommand = new Command<SupportContact>((step) =>
                {

                    EmailCommandExecuted(step);
                }));
            }
        }

        /// <summary>
        /// Does nothing when the contact has no Email.
        /// </summary>
        private async void EmailCommandExecuted(SupportContact contactDetails)
        {
            if (contactDetails.Email != null)
            {
                var linkProperties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Email", $"{contactDetails.Email}" },
                    };
                TrackEvent(TelemetryEventName.Support, TelemetryAction.ClickedonEmail, linkProperties);
                // Only a contact titled "OnboardMe" gets the composer prefilled with the subject
                // and body from Labels; every other contact opens a plain mailto link.
                if (contactDetails.Title == "OnboardMe")
                {
                    List<string> recipientList = new List<string>() { contactDetails.Email };

                    await SendEmail(Labels.EmailSubject, Labels.EmailBody, recipientList);
                }
                else
                {
                    await Launcher.OpenAsync(new Uri($"mailto:{contactDetails.Email}"));
                }

                // Runs after either branch, so the address is on the clipboard even if no mail app
                // handled it.
                await Clipboard.SetTextAsync(contactDetails.Email);
                if (Clipboard.HasText)
                {
                    await Clipboard.GetTextAsync();
                }
            }
        }
        public void InvalidPhoneAlert()
        {
            // DisplayAlert is UI work, so it is posted to the main thread and can be called from
            // any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(Labels.HMPhoneOopsTitle, Labels.PhoneNumberInvalidMessage, Labels.Ok);
            });
        }
        public void PlacePhoneCall(string number)
        {
            try
            {
                // Example: "+1 (800) 555-0100" becomes "18005550100" here, loses the leading 1
                // below and ends as "8005550100".
                var num = System.Text.RegularExpressions.Regex.Replace(number, @"[^0-9]", "");
                var Formattednum = num.TrimStart(new Char[] { '0' });
                // Zeros are trimmed first and then ones, and each trim removes every repeated
                // leading character, so "0011234..." loses all four.
                Formattednum = Formattednum.TrimStart(new Char[] { '1' });
                // Only 10 to 14 digits left after trimming are dialed; anything shorter or longer,
                // including an all-zero or all-one input, shows the invalid-number alert.
                if (!string.IsNullOrWhiteSpace(Formattednum) && Formattednum.Length >= 10 && Formattednum.Length <= 14)
                {
                    PhoneDialer.Open(Formattednum);
                    var phoneProperties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "MobileNumber", $"{Formattednum}" },
                    };
                    TrackEvent(TelemetryEventName.Support, TelemetryAction.ClickedonCall, phoneProperties);
                }
                else
                {
                    InvalidPhoneAlert();
                }


            }
            catch (Xamarin.Essentials.FeatureNotSupportedException ex)
            {
                // Raised when the device has no dialer; the raw input and the candidate number are
                // logged, and the user sees the same alert as for a bad number.
                var Crashedproperties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "SupportDetailViewModel.PlacePhoneCall", $"Phone Dialer is not being supported on this device - {number}" },
                    {"CandidateNumber", $"{AppUtilities.Candidate.CandidateNumber}" },
                };
                Crashes.TrackError(ex, Crashedproperties);
                InvalidPhoneAlert();
            }
            catch (System.Exception ex)
            {
                // Catches any other failure, such as a null number reaching Regex.Replace, and
                // handles it the same way with a different log message.
                var Crashedproperties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "SupportViewDetailModel.PlacePhoneCall", $"Failed to place phone call as it's in invalid dial format - {number}" },
                    {"CandidateNumber", $"{AppUtilities.Candidate.CandidateNumber}" },
                };
                Crashes.TrackError(ex, Crashedproperties);
                InvalidPhoneAlert();
            }
        }

        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };
                // Opens the platform's mail composer with the message; errors are logged and
                // swallowed, so callers always see the task complete.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                Crashes.TrackError(fbsEx);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
    }
}
