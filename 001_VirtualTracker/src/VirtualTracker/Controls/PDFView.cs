/*
 * A CustomWebView whose IsPDF flag sets Type to ".pdf" when true and back to null when false.
 */
using Xamarin.Forms;

namespace VirtualTracker.Controls
{
    public class PDFView : CustomWebView
    {
        public static readonly BindableProperty IsPDFProperty = BindableProperty.Create(nameof(IsPDF), typeof(bool), typeof(PDFView), false,
            propertyChanged: (b, o, n) => ((PDFView)b).Type = (bool)n ? ".pdf" : null);

        public bool IsPDF
        {
            get { return (bool)GetValue(IsPDFProperty); }
            set { SetValue(IsPDFProperty, value); }
        }
    }
}
