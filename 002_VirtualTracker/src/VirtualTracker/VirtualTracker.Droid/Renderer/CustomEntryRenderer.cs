/*
 * Android renderer for CustomEntry, registered through ExportRenderer. When an element attaches,
 * it can replace the native background with a rounded rectangle built from the element's
 * background colour, border and corner radius. It then sets 12 dp horizontal padding. DpToPixels
 * converts density-independent values to pixels using the screen's DisplayMetrics.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using VirtualTracker.Controls;
using VirtualTracker.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace VirtualTracker.Droid.Renderer
{
   public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Styling is applied only when an element is attached, not when the renderer is being
            // detached and NewElement is null.
            if (e.NewElement != null)
            {
                // Element is cast directly; the export attribute binds this renderer to
                // CustomEntry.
                CustomEntry entryElement = (CustomEntry)Element;
                if (entryElement.IsCurvedCornersEnabled)
                {
                    var gradientDrawable = new GradientDrawable();
                    gradientDrawable.SetShape(ShapeType.Rectangle);
                    gradientDrawable.SetColor(entryElement.BackgroundColor.ToAndroid());
                    // BorderWidth is passed straight through as the stroke width, unlike the
                    // corner radius, which is scaled from dp.
                    gradientDrawable.SetStroke(entryElement.BorderWidth, entryElement.BorderColor.ToAndroid());
                    gradientDrawable.SetCornerRadius(DpToPixels(Context, Convert.ToSingle(entryElement.CornerRadius)));
                    // The native background is replaced only when curved corners are enabled;
                    // otherwise the platform default stays.
                    Control.SetBackground(gradientDrawable);
                }
                // Left and right padding are fixed at 12 dp whether or not corners are curved,
                // while top and bottom keep their current values.
                Control.SetPadding((int)CustomEntryRenderer.DpToPixels(this.Context, 12f),
                                        Control.PaddingTop,
                                        (int)CustomEntryRenderer.DpToPixels(this.Context, 12f),
                                        Control.PaddingBottom);

            }
        }

        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            // ApplyDimension scales by display density, e.g. 12 dp on a density-2.0 screen gives
            // 24 px.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }

}
