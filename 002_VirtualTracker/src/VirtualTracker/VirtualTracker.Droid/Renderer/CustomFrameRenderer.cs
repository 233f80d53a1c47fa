/*
 * Android renderer for CustomFrame that gives the native frame background a separate radius for
 * each corner. The radius is applied once the element and native control both exist, and again
 * whenever CornerRadius changes. Each update reads the four corner values from the element,
 * converts them to pixels and writes them into the background GradientDrawable. If the background
 * is not a GradientDrawable or no radius is available, nothing changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using VirtualTracker.Controls;
using VirtualTracker.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CustomFrame), typeof(CustomFrameRenderer))]
namespace VirtualTracker.Droid.Renderer
{
    public class CustomFrameRenderer : FrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            // Both the element and the native control are needed, because the update reads Element
            // and Control.Background.
            if (e.NewElement != null && Control!=null)
            {
                UpdateCornerRadius();
            }
        }
            protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                base.OnElementPropertyChanged(sender, e);

                if (e.PropertyName == nameof(CustomFrame.CornerRadius) || e.PropertyName == "CustomFrame")
                {
                    UpdateCornerRadius();
                }
            }
        

        private void UpdateCornerRadius()
        {
            // Backgrounds of any other drawable type are left unchanged.
            var drawable = Control.Background as GradientDrawable;
            if (drawable != null)
            {
                var cornerRadius = (Element as CustomFrame)?.CornerRadius;
                if (!cornerRadius.HasValue)
                {
                    return;
                }

                // Corner values are in device-independent units; ToPixels scales them by screen
                // density, so 10 becomes 30 pixels at density 3.
                float topLeft = Context.ToPixels(cornerRadius.Value.TopLeft);
                float topRight = Context.ToPixels(cornerRadius.Value.TopRight);
                float bottomLeft = Context.ToPixels(cornerRadius.Value.BottomLeft);
                float bottomRight = Context.ToPixels(cornerRadius.Value.BottomRight);

                // order is important - same as CSS border-radius - clockwise starting with top-left
                float[] cornerRadii = new[]
                {
                    topLeft, topLeft,
                    topRight, topRight,
                    bottomRight, bottomRight,
                    bottomLeft, bottomLeft,
            };

                // SetCornerRadii expects eight floats, an x and a y radius for each corner, so
                // each value is repeated to give round corners.
                drawable.SetCornerRadii(cornerRadii);
            }
        }
    }
}
