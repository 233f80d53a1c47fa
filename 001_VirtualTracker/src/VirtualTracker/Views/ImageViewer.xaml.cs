/*
 * Displays one image loaded from a caller-supplied URL on a page titled by the caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VirtualTracker.Helpers;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewer : ContentPage
    {
        public ImageViewer(string url, string title)
        {
            // Must run first, because it creates the XAML-named ffImageCache element that the
            // following lines set.
            InitializeComponent();

            Title = title;
            ffImageCache.Source = url;
            
            // Bindings in the XAML resolve against this page's own properties.
            BindingContext = this;
        }
    }
}
