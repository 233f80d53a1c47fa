/*
 * Serves as the app's root shell: it registers the page routes, binds a new view model, opens on
 * the journey tab and resets the shared stage index to the first stage. Menu navigation is routed
 * to NavigatedByMenu through a static event subscribed in the constructor. When the shell is
 * detached, OnParentSet removes that handler and the view model's notification-icon handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VirtualTracker.ViewModels;
using VirtualTracker.Helpers;


namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : Shell
    {
        private HomePageViewModel homePageViewModel;
        public HomePage()
        {
            Register();
            InitializeComponent();
            this.homePageViewModel = new HomePageViewModel();
            BindingContext = this.homePageViewModel;

            rootShell.CurrentItem = journeyTab;
            AppUtilities.SelectedStageIndex = 0;
            // Subscribing to a static event keeps this shell reachable until OnParentSet
            // unsubscribes it.
            EventHelpers.OnNavigationByMenu += NavigatedByMenu;
        }

        // Taken off the app (signed out or replaced by a new shell): its handlers leave the static events.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                BaseViewModel.Notification.ReloadNotifications -= homePageViewModel.UpdateNotificationIcon;
                EventHelpers.OnNavigationByMenu -= NavigatedByMenu;
            }
        }

        public void NavigatedByMenu()
        {
            // If there is no stored "logincount" value, or it is empty, a new Walkthrough page is
            // shown. Any other value returns to the journey tab.
            if (string.IsNullOrEmpty(LocalStorageHelper.GetValue("logincount")))
            {
              rootShell.CurrentItem = new Walkthrough();
            }
            else
            {
                rootShell.CurrentItem = journeyTab;
            }
        }

        private void Register()
        {
            Routing.RegisterRoute(nameof(Login), typeof(Login));
            Routing.RegisterRoute(nameof(Walkthrough), typeof(Walkthrough));
            Routing.RegisterRoute(nameof(Checklist), typeof(Checklist));
            Routing.RegisterRoute(nameof(Journey), typeof(Journey));
            // These routes use literal names rather than nameof, so navigation strings must match
            // them exactly.
            Routing.RegisterRoute("FacilityAccess", typeof(FacilityAccessPage));
            Routing.RegisterRoute("DigitalAccess", typeof(DigitalAccessPage));
            Routing.RegisterRoute(nameof(ScreeningDetail), typeof(ScreeningDetail));
            Routing.RegisterRoute(nameof(InAppBrowser), typeof(InAppBrowser));
            Routing.RegisterRoute(nameof(ProfilePage), typeof(ProfilePage));
            Routing.RegisterRoute("NotificationDetailPage", typeof(NotificationDetailPage));
            Routing.RegisterRoute(nameof(FirstTaskComplete), typeof(FirstTaskComplete));
        }
    }
}
