/*
 * Acts as the application root. The constructor builds a static service container, starts HTTP
 * setup and applies a theme. OnStart records the last active time, checks whether a logout is
 * needed, shows the Login page, runs a store version check when online, asks for location
 * permission and starts listening for connectivity changes. The version check compares the
 * installed build with the store build and asks the server whether the installed build is still
 * supported. A supported build gets a dismissible prompt, shown until the user cancels it for that
 * version; an unsupported build gets a prompt whose buttons exit the app.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using VirtualTracker.Common;
using VirtualTracker.Common.Interface;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Resources;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.AlertDialogModal;

namespace VirtualTracker
{
    public partial class App : Application
    {
        #region Ctor
        /// <summary>
        /// SetupServices runs here, so ServiceProvider is filled before any GetViewModel call. The
        /// task from InitAsync is not awaited, so construction continues while it runs.
        /// </summary>
        public App()
        {
            InitializeComponent();
            SetupServices();
            HttpConnection.Instance.InitAsync();
            ThemeHelper.SetAppTheme(Theme.ProvidenceBlue);
        }
        #endregion
        #region properties
        /// <summary>
        /// Static and shared by every App instance; it stays null until SetupServices has run.
        /// </summary>
        protected static IServiceProvider ServiceProvider { get; set; }
        #endregion
        #region Override methods
        protected override async void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("android={Your Android App secret here};" +
                        "uwp={Your UWP App secret here};" +
                        "ios={Your iOS App secret here};",
                        typeof(Analytics), typeof(Crashes));
            // The last active time is stored and the logout check runs on the main thread. OnStart
            // does not await this block, so it continues straight on to set the Login page.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LocalStorageHelper.StoreValue(LocalStorageKeys.LastActiveDateTime, DateTime.Now.ToString());
                await WebAPIService.Instance.CheckIfLogoutNeedAsync();
            });
            AppUtilities.IsLoginNavigated = false;
            // A fresh Login page becomes the root before the version check starts, because the
            // update dialogs are shown over Current.MainPage.
            MainPage = new Login();
            // CheckIfNeedInstallLatestVersion is async void, so OnStart does not wait for it, and
            // the permission request runs alongside the version check.
            if (WebAPIService.Instance.IsConnectionAvailable())
            {
                CheckIfNeedInstallLatestVersion();
            }
            await CheckAndRequestLocationPermission();
            Connectivity.ConnectivityChanged -= (sender, args) => ShowNetworkChangeNotification(Connectivity.NetworkAccess);
            // Each change passes the current NetworkAccess, not the change event's arguments, to
            // ShowNetworkChangeNotification.
            Connectivity.ConnectivityChanged += (sender, args) => ShowNetworkChangeNotification(Connectivity.NetworkAccess);
        }
        /// <summary>
        /// Show popup when connection changes.
        /// </summary>
        /// <param name="network"></param>
        private void ShowNetworkChangeNotification(NetworkAccess network)
        {
            // When Internet access returns, the flag is cleared so that a later loss alerts again,
            // the logout check runs again, and a new Login page replaces the current root.
            if (network == NetworkAccess.Internet)
            {
                AppUtilities.IsConnectivityMessageDisplay = false;
                WebAPIService.Instance.CheckIfLogoutNeed();
                MainPage = new Login();
            }
            else
            {
                // The flag limits the alert to one per outage. For example, a change to Local and
                // then to None shows a single alert until Internet access comes back.
                if (!AppUtilities.IsConnectivityMessageDisplay)
                {
                    AppUtilities.IsConnectivityMessageDisplay = true;
                    // DisplayAlert is a UI call, so it is queued on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Labels.NoConnectionTitle,
                        Labels.NoConnectionMessage, Labels.Ok));
                }
            }
        }
        /// <summary>
        /// Handle when your app sleeps.
        /// </summary>
        protected override void OnSleep()
        {
            //Do nothing
        }
        /// <summary>
        /// Handle when your app resumes
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // On every resume the selected stage index is set back to -1, while OnSleep does
            // nothing.
            AppUtilities.SelectedStageIndex = -1;
        }
        /// <summary>
        /// Check and Requests for location permission
        /// </summary>
        /// <returns></returns>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // A status that is already granted is returned without prompting.
            if (status == PermissionStatus.Granted)
                return status;
            // On iOS the system does not show the permission prompt again after a denial, so a
            // denied status is returned as it is. Any other status on either platform leads to a
            // request.
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }
        /// <summary>
        /// Checks for latest version is available or not
        /// </summary>
        public async void CheckIfNeedInstallLatestVersion()
        {
            // IsBusy is set on this local instance and is reset in finally, whatever the outcome.
            var baseViewModel = new BaseViewModel();
            try
            {
                baseViewModel.IsBusy = true;
                var latestVersion = Plugin.LatestVersion.CrossLatestVersion.Current;
                var latestVersionNumber = await latestVersion.GetLatestVersionNumber();
                var installedVersionNumber = latestVersion.InstalledVersionNumber;
                // Any runtime other than Android maps to "ios" in the support endpoint path.
                string platform = Device.RuntimePlatform == Device.Android ? "android" : "ios";

                // If the installed build is the latest one, nothing else happens.
                if (!(await latestVersion.IsUsingLatestVersion()))
                {
                    //Can use latestVersion.OpenAppInStore() to open app
                    var installedVersionNumberChecked = LocalStorageHelper.GetValue("MyVersionKey");
                    
                    // For example, Android with installed version 1.2.0 calls
                    // "configuration/android/1.2.0/support". A null response, or an IsSupported
                    // value that is not true, falls to the unsupported branch.
                    var supportedVersion = await WebAPIService.Instance.GetAsync<Models.SupportedVersion>($"configuration/{platform}/{installedVersionNumber}/support", "");
                    if (supportedVersion?.IsSupported == true)
                    {
                        // If the user cancelled on 1.2.0, the key holds "1.2.0" and the prompt
                        // stays hidden until the installed version differs.
                        if (installedVersionNumberChecked == null || installedVersionNumberChecked != installedVersionNumber)
                        {
                            // Auto-dismiss is on, so either button closes this optional prompt.
                            await new AlertDialogBuilder()
                            .SetAutoDismiss(true)
                            .SetModalPageBackgroundColor(Color.Navy, 0.3)
                            .SetTitle(
                                "ⓘ New Version Update")
                            .SetMessage(
                                "We noticed you are using an old version (" + installedVersionNumber + "). " + "Please update to the latest version (" + latestVersionNumber + ").")
                            .SetPositiveButton("OK", async () =>
                            {
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    await latestVersion.OpenAppInStore();
                                    // After the store opens, Android ends the process and iOS
                                    // aborts the current thread.
                                    Process.GetCurrentProcess().Kill();
                                }
                                else if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await latestVersion.OpenAppInStore();
                                    Thread.CurrentThread.Abort();
                                }
                            })
                            .SetNegativeButton("CANCEL", async () =>
                            {
                                // Storing the installed version here suppresses this prompt on
                                // later launches of the same build.
                                await LocalStorageHelper.StoreValue("MyVersionKey", installedVersionNumber);
                            })
                            .Build()
                            .Show(Current.MainPage);
                        }
                    }
                    else
                    {
                        // Auto-dismiss is off, so the dialog stays until a button is pressed, and
                        // both buttons end the app.
                        var alrtPage = new AlertDialogBuilder()
                            .SetAutoDismiss(false)
                            .SetModalPageBackgroundColor(Color.Navy, 0.3)
                            .SetTitle(
                                "⚠ New Version Update")
                            .SetMessage(
                                $"We noticed you are using an old version " +
                                $"({installedVersionNumber}) that is no longer supported. " +
                                $"Please update to the latest version ({latestVersionNumber}). " +
                                "Close will exit the app.")
                            .SetPositiveButton("OK", async () =>
                            {
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    await latestVersion.OpenAppInStore();
                                    Process.GetCurrentProcess().Kill();
                                }
                                else if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await latestVersion.OpenAppInStore();
                                    Thread.CurrentThread.Abort();
                                }
                            })
                            .SetNegativeButton("CLOSE", () =>
                            {
                            if (Device.RuntimePlatform == Device.Android)
                                {
                                    Process.GetCurrentProcess().Kill();
                                }
                                else if (Device.RuntimePlatform == Device.iOS)
                                {
                                    Thread.CurrentThread.Abort();
                                }
                            })
                            .Build();

                        // On Android, each time the dialog disappears the whole check runs again,
                        // which shows the blocking prompt again.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            alrtPage.Disappearing -= (sender, args) => CheckIfNeedInstallLatestVersion();
                            alrtPage.Disappearing += (sender, args) => CheckIfNeedInstallLatestVersion();
                        }

                        await alrtPage.Show(Current.MainPage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the check, such as a network or store lookup error, is sent to
                // Crashes with context and the candidate number. No dialog is shown to the user.
                var properties = new Dictionary<string, string>
                {
                            { "On Launch of Application (App.xaml.cs)", "Version check Error" },
                            { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                        };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                baseViewModel.IsBusy = false;
            }
        }
        /// <summary>
        /// Gets Viewmodel
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <returns></returns>
        public static BaseViewModel GetViewModel<TViewModel>() where TViewModel : BaseViewModel
        {
            // GetService returns null for a type that is not registered. Only LoginViewModel and
            // ProfilePageViewModel are registered, and each is transient, so every call creates a
            // new instance.
            return ServiceProvider.GetService<TViewModel>();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Sets Services
        /// </summary>
        private void SetupServices()
        {
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddTransient<LoginViewModel>();
            serviceCollection.AddTransient<ProfilePageViewModel>();
            // Singletons give one hub connection builder and one SignalR service for the
            // container's lifetime.
            serviceCollection.AddSingleton<IHubConnectionBuilder, HubConnectionBuilder>();
            serviceCollection.AddSingleton<ISignalRService, SignalRService>();
            // The built provider replaces any earlier one in the static property.
            ServiceProvider = serviceCollection.BuildServiceProvider();
        }
        #endregion
    }
}
