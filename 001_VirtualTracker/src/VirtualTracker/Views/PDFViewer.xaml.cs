/*
 * Shows a URL in a titled page, handing it to the view's Uri property on Android and to its Source
 * on other platforms.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFViewer : ContentPage
    {
        public PDFViewer(string url, string title)
        {
            InitializeComponent();
            Title = title;
            if (Device.RuntimePlatform == Device.Android)
            {
                this.pdfView.Uri = url;
                // Pinch zoom stays enabled while the following line hides Android's on-screen zoom
                // buttons.
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WebView.EnableZoomControls(this.pdfView.On<Xamarin.Forms.PlatformConfiguration.Android>(), true);
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WebView.DisplayZoomControls(this.pdfView.On<Xamarin.Forms.PlatformConfiguration.Android>(), false);
            }
            else
                this.pdfView.Source = url;
            // Bindings in the XAML resolve against this page's own properties.
            BindingContext = this;
        }

    }
}
