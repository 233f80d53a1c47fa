/*
 * Map from Xamarin.Forms.Maps under its own type, adding no members.
 */
using Xamarin.Forms.Maps;

namespace VirtualTracker.Helpers
{
    public class MapView : Map
    {
    }
}
