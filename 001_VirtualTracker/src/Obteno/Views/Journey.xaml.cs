using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class Journey : ContentPage
    {
    }
}
