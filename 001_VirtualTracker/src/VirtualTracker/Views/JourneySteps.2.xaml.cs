using VirtualTracker.Interface;
using VirtualTracker.Model;
using VirtualTracker.Tablob;
using VirtualTracker.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JourneySteps : ContentPage
    {
        public JourneySteps()
        {
            InitializeComponent();
        }
    }
}
