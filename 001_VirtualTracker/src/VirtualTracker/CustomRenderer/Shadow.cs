using Xamarin.Forms;

namespace VirtualTracker.CustomRenderer
{
    public class Shadow
    {
        public Size ShadowOffset { get; set; }
        public double ShadowOpacity { get; set; }
        public Color ShadowColor { get; set; }
        public double ShadowRadius { get; set; }
    }
}
