using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Journey : ContentPage
    {
        public Journey()
        {
            InitializeComponent();
        }
    }
}
