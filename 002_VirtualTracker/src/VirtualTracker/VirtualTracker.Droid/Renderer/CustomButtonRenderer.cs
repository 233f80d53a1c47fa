/*
 * Android renderer for CustomButton that stops Android from showing button text in all capitals.
 */
using Android.Content;
using VirtualTracker.Controls;
using VirtualTracker.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace VirtualTracker.Droid.Renderer
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            // The base call must run first because it creates the native Android button that
            // Control then holds.
            base.OnElementChanged(e);

            var button = Control as Android.Widget.Button;
            button.SetAllCaps(false);
        }
    }
}
