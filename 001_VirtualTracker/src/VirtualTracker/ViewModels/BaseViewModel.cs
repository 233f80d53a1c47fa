/*
 * Holds the state and helpers that the app's view models share. Its properties raise change
 * notifications through OnPropertyChanged so bound views refresh, and setting IsBusy also shows or
 * hides a global loading overlay. CheckNetworkConnectivity gates every network method here.
 * LoadCandidateData reads the candidate and requisition numbers from local storage, fetches the
 * candidate and writes fresh values back to storage. LoadFacilityLocation and
 * UpdateNotificationCount then read those stored keys. Alerts, the loading overlay and
 * notification messages are all sent through the UI thread.
 */
using Acr.UserDialogs;
using IdentityModel.Client;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using VirtualTracker.Views;
using Location = VirtualTracker.Models.Location;

namespace VirtualTracker.ViewModels
{
    /// <summary>
    /// Base view model
    /// </summary>
    public class BaseViewModel : BaseModel
    {
        private string _title;        
        private bool _isBusy;        
        private bool _isNotificationRead;        
        private bool _displayDueDateWarning;        
        private Location _primaryFacility;
        private bool _isAccessible;
        private Candidate _candidateData;
        /// <summary>
        /// Only the DueDateLabelColor getter reads this backing value, and the getter recomputes it
        /// from DisplayDueDateWarning on every read.
        /// </summary>
        public Color _dueDateLabelColor { get; set; }

        /// <summary>
        /// A static field, so every view model shares one handler. UpdateNotificationCount uses it
        /// to switch the unread-notification icon.
        /// </summary>
        public static UpdateNotificationEventHandler Notification = new UpdateNotificationEventHandler();

        /// <summary>
        /// Base view model constructor
        /// </summary>
        public BaseViewModel()
        {
        }

        #region - Properties -

        /// <summary>
        /// Title property
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// IsNotificationRead property
        /// </summary>
        public bool IsNotificationRead
        {
            get { return _isNotificationRead; }
            set
            {
                _isNotificationRead = value;
                OnPropertyChanged("IsNotificationRead");
            }
        }

        /// <summary>
        /// PrimaryFacilityLocation property
        /// </summary>
        public Location PrimaryFacilityLocation
        {
            get
            {
                return _primaryFacility;
            }
            set
            {
                _primaryFacility = value;
                OnPropertyChanged("PrimaryFacilityLocation");
            }
        }

        /// <summary>
        /// IsBusy property
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The setter has no equality check, so setting true twice calls ShowLoading twice.
                // Callers pair each true with a false, usually in a finally block, so the overlay
                // is not left on screen after an error.
                _isBusy = value;
                //Show loading symbol
                if (_isBusy)
                {
                    // The overlay calls are queued onto the UI thread, so IsBusy can be set from
                    // background continuations after an await.
                    Device.BeginInvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading("Loading..."); });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
                }

                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// IsAccessible property
        /// </summary>
        public bool IsAccessible
        {
            get { return _isAccessible; }
            set
            {
                _isAccessible = value;
                OnPropertyChanged("IsAccessible");
            }
        }

        /// <summary>
        /// CandidateData property
        /// </summary>
        public Candidate CandidateData
        {
            get { return _candidateData; }
            set
            {
                _candidateData = value;
                OnPropertyChanged("CandidateData");
            }
        }

        /// <summary>
        /// Check network connectivity
        /// </summary>
        /// <returns></returns>
        public bool CheckNetworkConnectivity()
        {
            //Implemented checking the network availability in a common location instead all pages
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Clearing the shared flag once the connection is back lets the next loss of
                // connectivity show the alert again.
                AppUtilities.IsConnectivityMessageDisplay = false;
                return true;
            }
            else if (!AppUtilities.IsConnectivityMessageDisplay) //Display an alert only once until connectivity is back
            {
                AppUtilities.IsConnectivityMessageDisplay = true;
                // The alert is queued and not awaited, so the method returns false at once while
                // the dialog appears later.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(Labels.NoInternetTitle, Labels.NoInternetMessage, Labels.Ok);
                });
            }
            return false;
        }

        /// <summary>
        /// Create logout url for mobile identity server logout
        /// </summary>
        /// <returns></returns>
        public string CreateLogoutRequest()
        {
            try
            {
                // The identity server's end-session endpoint becomes the base of the logout URL.
                var endSessionUrl = new RequestUrl(AppConstant.EndSessionURI);
                string idToken = LocalStorageHelper.GetValue("IdToken");

                // IdentityModel adds id_token_hint and post_logout_redirect_uri as query
                // parameters. The identity server uses the ID token stored at login to find the
                // session to end.
                return endSessionUrl.CreateEndSessionUrl(idTokenHint: idToken, postLogoutRedirectUri: AppConstant.PostLogoutRedirectURI);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Analytics.TrackEvent("ex");
            }
            // This is reached only when building the URL throws. Callers must treat an empty
            // result as a failure to build a logout URL.
            return string.Empty;
        }

        /// <summary>
        /// Display network alert
        /// </summary>
        public void DisplayNetworkAlert()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(Labels.NoConnectionTitle, Labels.NoConnectionMessage, Labels.Ok);
            });
        }

        /// <summary>
        /// Whether due date passed
        /// </summary>
        public bool DisplayDueDateWarning
        {
            get
            {
                return _displayDueDateWarning;
            }
            set
            {
                _displayDueDateWarning = value;
                OnPropertyChanged("DisplayDueDateWarning");
                // DueDateLabelColor is computed from this flag, so its change is raised here too.
                // Without it, a bound label would keep its old color.
                OnPropertyChanged("DueDateLabelColor");
            }
        }

        /// <summary>
        /// DueDateLabelColor as a xaml property
        /// </summary>
        public Color DueDateLabelColor
        {
            get
            {
                // Navy is the default, and red is used when the due-date warning is on. Because
                // the getter overwrites the backing value on each read, a value given to the
                // setter is replaced at the next read.
                _dueDateLabelColor = Color.Navy;
                if (DisplayDueDateWarning)
                    _dueDateLabelColor = Color.Red;
                return _dueDateLabelColor;
            }
            set
            {
                _dueDateLabelColor = value;
                OnPropertyChanged("DueDateLabelColor");
            }
        }

        ICommand _GoBackCommand;
        /// <summary>
        /// go back command
        /// </summary>
        public ICommand GoBackCommand
        {
            get
            {
                // The command is created lazily on first access, and the same instance is returned
                // after that.
                if (_GoBackCommand == null)
                {
                    _GoBackCommand = new Command(() =>
                    {
                        GoBackCommandMethod();
                    });
                }

                return _GoBackCommand;
            }
        }

        /// <summary>
        /// Go back method
        /// </summary>
        private void GoBackCommandMethod()
        {
            try
            {
                // Going back replaces the whole main page with a new HomePage rather than popping
                // a navigation stack, so any page history is dropped.
                Application.Current.MainPage = new HomePage();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Alert messaage
        /// </summary>
        public void AlertMessage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(Labels.OopsErrorTitle, Labels.OopsErrorMessage, Labels.Ok);
            });
        }

        /// <summary>
        /// Client side alert messages
        /// </summary>
        /// <param name="errorMessage"></param>
        public void AlertMessage(string errorMessage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(Labels.OopsErrorTitle, errorMessage, Labels.Ok);
            });
        }

        /// <summary>
        /// Load candidate details
        /// </summary>
        /// <param name="cancelBusyActivity"></param>
        /// <returns></returns>
        public async Task LoadCandidateData(bool cancelBusyActivity = true)
        {
            // Pass false when the caller already controls the loading overlay, so that this method
            // neither shows it again nor hides it early.
            if (cancelBusyActivity)
                this.IsBusy = true;

            try
            {
                if (CheckNetworkConnectivity())
                {
                    string candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                    string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");

                    if (!string.IsNullOrEmpty(candidateNumber) && !string.IsNullOrEmpty(requisitionNumber))
                    {
                        // Nothing happens unless both stored numbers are present. Errors from the
                        // web call or from deserializing are not caught here, so they reach the
                        // caller after the finally block resets IsBusy.
                        CandidateData = JsonConvert.DeserializeObject<Candidate>(await WebAPIService.Instance.GetAsyncResult($"candidate/{candidateNumber}/requisition/{requisitionNumber}"));

                        if (CandidateData != null)
                        {
                            // Formats the date as a three-letter month, a two-digit day and a
                            // four-digit year, using the current culture's month names.
                            CandidateData.EstimatedStartDateString = string.Format("{0:MMM dd, yyyy}", CandidateData.EstimatedStartDate);
                            //Store candidate details in local storage
                            await LocalStorageHelper.StoreValue(LocalStorageKeys.EmployeeId, CandidateData.EmployeeId);
                            // Writing the returned identifiers back to storage keeps later calls,
                            // such as UpdateNotificationCount, on the same candidate and
                            // requisition. The key is spelled "CandiateNumber" here, as everywhere
                            // it is read.
                            await LocalStorageHelper.StoreValue("CandiateNumber", CandidateData.CandidateNumber);
                            await LocalStorageHelper.StoreValue("RequisitionNumber", CandidateData.RequisitionNumber);
                            await LocalStorageHelper.StoreValue("RoleId", Convert.ToString(CandidateData.RoleId));
                            await LocalStorageHelper.StoreValue("CandidateId", CandidateData.CandidateId.ToString());
                        }
                    }
                }
            }
            finally
            {
                // Runs whether or not the load succeeded, and only when this method turned the
                // overlay on.
                if (cancelBusyActivity)
                    this.IsBusy = false;
            }
        }

        /// <summary>
        /// Load facility location
        /// </summary>
        /// <returns></returns>
        public async Task LoadFacilityLocation()
        {
            if (CheckNetworkConnectivity())
            {
                // The location is fetched only once. After a primary location is found, later
                // calls do nothing, and IsAccessible keeps its value.
                if (PrimaryFacilityLocation == null)
                {
                    string employeeId = LocalStorageHelper.GetValue(LocalStorageKeys.EmployeeId);

                    // The stored employee id is only checked for presence and is not used in the
                    // request path. Without it, the facility counts as not accessible and no
                    // request is made.
                    if (string.IsNullOrWhiteSpace(employeeId))
                    {
                        IsAccessible = false;
                        return;
                    }

                    try
                    {
                        IsBusy = true;
                        // IsBusy is set only after the offline and missing-id checks, so those
                        // early exits never show the overlay.
                        Employee employeeDetails = await WebAPIService.Instance.GetAsync<Employee>(@"identity/");

                        if (employeeDetails != null && employeeDetails.locations != null && employeeDetails.locations.Count > 0)
                        {
                            // Takes the first location flagged IsPrimary. If several are flagged,
                            // only the first one in list order is used.
                            Location locationDetails = employeeDetails.locations.Where(l => l.IsPrimary).FirstOrDefault();

                            if (locationDetails != null)
                            {
                                this.PrimaryFacilityLocation = locationDetails;
                                IsAccessible = true;
                                return;
                            }
                        }

                        // Reached when the employee has no locations or none is flagged primary.
                        // If the request throws, IsAccessible is left unchanged instead.
                        IsAccessible = false;
                    }
                    catch (Exception ex)
                    {
                        // The context dictionary is attached to the crash report so the failure
                        // can be traced to this method and candidate.
                        Dictionary<string, string> formParams = new Dictionary<string, string>();
                        formParams.Add("BaseViewModel.LoadFacilityLocation", "Failed to load facility location.");
                        formParams.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber);
                        Crashes.TrackError(ex, formParams);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Update notification icon
        /// </summary>
        /// <returns></returns>
        public async Task UpdateNotificationCount()
        {
            try
            {
                if (CheckNetworkConnectivity())
                {
                    string candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                    string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");

                    // Only the candidate number is checked; the stored requisition number goes
                    // into the path as it is.
                    if (!string.IsNullOrEmpty(candidateNumber))
                    {
                        IEnumerable<Notification> notifications = await WebAPIService.Instance.GetAsync<IEnumerable<Notification>>($"notifications/candidate/{candidateNumber}/requisition/{requisitionNumber}");

                        if (notifications != null && notifications.Any())
                        {
                            // The icon shows unread when at least one notification has IsRead
                            // false. When the list is empty or null, nothing is updated, including
                            // the stored count.
                            Notification.UpdateNotificationIcon(notifications.Any(n => n.IsRead == false));
                            List<Notification> unreadNotifications = notifications.Where(x => !x.IsRead).ToList();

                            // Example: five notifications with two unread store "2" under
                            // NotificationCount and send 2 in both messages.
                            await LocalStorageHelper.StoreValue("NotificationCount", unreadNotifications.Count.ToString());
                            await Device.InvokeOnMainThreadAsync(() =>
                            {
                                // The messages are sent on the UI thread because their subscribers
                                // update visible elements such as the unread badge. One carries
                                // the count as an int, the other as a string.
                                MessagingCenter.Send("Onboardme", "notifications", unreadNotifications.Count);
                                MessagingCenter.Send<string>(unreadNotifications.Count.ToString(), "badge_count");
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> formParams = new Dictionary<string, string>();
                formParams.Add("BaseViewModel.UpdateNotificationCount", "Failed to update notification count.");
                formParams.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber);
                Crashes.TrackError(ex, formParams);
            }
        }

        /// <summary>
        /// Strip HTML tags method
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string StripTagsCharArray(string source)
        {
            // The output can never be longer than the input, so an array of source.Length is
            // enough. A null source throws NullReferenceException here, and an empty one returns
            // an empty string.
            char[] array = new char[source.Length];
            int arrayIndex = 0;
            bool inside = false;

            for (int i = 0; i < source.Length; i++)
            {
                char let = source[i];
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                // Characters between '<' and '>' are dropped along with the brackets. Example:
                // "<b>Hi</b> there" gives "Hi there". A stray '>' is removed and keeps the
                // following text, so "a>b" gives "ab". An unclosed '<' drops everything after it,
                // so "a<b" gives "a".
                if (!inside)
                {
                    array[arrayIndex] = let;
                    arrayIndex++;
                }
            }
            // Only the first arrayIndex characters were filled, so the rest of the array is not
            // copied.
            return new string(array, 0, arrayIndex);
        }

        /// <summary>
        /// Track events 
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="actionName"></param>
        /// <param name="actionDescription"></param>
        public void TrackEvent(TelemetryEventName eventName, TelemetryAction actionName, Dictionary<string, string> actionDescription)
        {
            // A description dictionary is required. Pass an empty dictionary when there is nothing
            // to add.
            if (actionDescription == null)
            {
                throw new ArgumentNullException(nameof(actionDescription));
            }
            AnalyticsLogger.TrackEvent(new EventLog(eventName, actionName, actionDescription));
        }

        #endregion - Properties -

    }//End of class BaseViewModel
}//End of namespace VirtualTracker.ViewModels
