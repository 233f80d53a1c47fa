using VirtualTracker.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionsDetail : ContentPage
    {
        public InstructionsDetail()
        {
            InitializeComponent();
        }
    }
}
