using Xamarin.Forms;

namespace VirtualTracker.CustomRenderer
{
    public class ContentViewWithShadow : ContentView
    {
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public double CornerRadius { get; set; }
        public Shadow Shadow { get; set; }
        public bool AutoParentShadow { get; set; }
        public bool AutomaticallyUpdateShadow { get; set; }
    }
}
