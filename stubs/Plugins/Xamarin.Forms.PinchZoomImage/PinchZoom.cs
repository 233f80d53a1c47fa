// Stand-in for Xamarin.Forms.PinchZoomImage (PinchZoom): holds its Content; the phone has no pinch.
namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}
