/*
 * Checklist page whose bindings come from a new ChecklistViewModel for each page instance.
 */
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class Checklist : ContentPage
    {
        public Checklist()
        {
            InitializeComponent();
            BindingContext = new ChecklistViewModel();
        }
    }
}
