using Xamarin.Forms;

namespace VirtualTracker.Controls
{
    // A button whose text shows as written (the Android renderer turns all caps off).
    public class CustomButton : Button
    {
    }
}
