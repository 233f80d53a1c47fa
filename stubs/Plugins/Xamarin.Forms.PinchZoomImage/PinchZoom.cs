// Stand-in for Xamarin.Forms.PinchZoomImage (PinchZoom): a container for the image; the phone has no pinch, so it only holds its Content.
namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}
