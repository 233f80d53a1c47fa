/*
 * Drives the first-run walkthrough: a fixed set of four slides, the last of which carries a video
 * instead of an icon-only layout. It also has a command that records the walkthrough as seen and
 * switches to the home page. The constructor also starts loading candidate data in the background
 * without waiting for it.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Resources;
using VirtualTracker.Views;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    public class WalkthroughViewModel : BaseViewModel
    {
        public WalkthroughViewModel()
        {
            // Stores logincount as "1" before replacing the root page, so the stored value is
            // written first.
            GetStartedCommand = new Command(async () =>
            {
                await LocalStorageHelper.StoreValue("logincount", "1");
                Application.Current.MainPage = new HomePage();
                EventHelpers.NavigationByMenu();
            });

            // The last slide flips both boolean flags and supplies a video address; the first
            // three share the same flags and an empty address.
            WalkthroughSlides = new ObservableCollection<WalkthroughSlide>()
            {
                 new WalkthroughSlide("resource://VirtualTracker.Resources.Icons.welcome-icon.svg", Labels.WelcomeToFamily, Labels.WelcomeToFamily_Desc,false,true,""),
                new WalkthroughSlide("resource://VirtualTracker.Resources.Icons.track-your-progress-icon.svg", Labels.TrackProgress, Labels.TrackProgress_Desc,false,true,""),
                 new WalkthroughSlide("resource://VirtualTracker.Resources.Icons.get-support-icon.svg", Labels.GetSupport, Labels.GetSupport_Desc,false,true,""),
                new WalkthroughSlide("resource://VirtualTracker.Resources.Icons.get-support-icon.svg", Labels.WelcomeProvidence, Labels.WelcomeProvidenceDec,true,false,"http://media.example/media/Welcome_mobile.mp4"),
            };
            // Fire-and-forget: the constructor returns at once, and any exception from this load
            // is never observed here.
            _ = Task.Run(async () => { await LoadCandidateData(true); }
              );
        }

        public ICommand GetStartedCommand { get; private set; }

        public ObservableCollection<WalkthroughSlide> WalkthroughSlides { get; set; }
    }
}
