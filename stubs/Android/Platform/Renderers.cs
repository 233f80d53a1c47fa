// Stand-in for Xamarin.Forms.Platform.Android's renderers: VisualElementRenderer/ViewRenderer (Element, Control, Context,
// OnElementChanged, OnElementPropertyChanged), the WebView, Button, Entry and (AppCompat) Frame renderers, the Shell renderer with
// its bottom navigation appearance tracker, and the extension methods the head calls (ToAndroid, ToPixels, SetShiftMode).
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Google.Android.Material.BottomNavigation;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    // What a Shell's tab bar looks like (the tracker's SetAppearance gets it); the head reads none of it.
    public interface IShellAppearanceElement
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context ?? Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public virtual AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnPropertyChanged;
            }
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            if (Element != null)
            {
                Element.PropertyChanged += OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// The native control stands in for the renderer here, whereas in Xamarin.Forms the
        /// renderer's View is the renderer itself, holding the control as a child view.
        /// </summary>
        public override AView View => (AView)Control ?? this;

        /// <summary>
        /// Only stores the control, unlike Xamarin.Forms, which also adds it to the renderer as a
        /// child view and applies the element's state to it.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var web = new global::Android.Webkit.WebView(Context);
                    web.Settings.JavaScriptEnabled = true;
                    // A plain WebViewClient, so no Navigating or Navigated events reach the
                    // element, unlike the client Xamarin.Forms installs.
                    web.SetWebViewClient(new global::Android.Webkit.WebViewClient());
                    SetNativeControl(web);
                }
                Control.Settings.BuiltInZoomControls = PlatformConfiguration.AndroidSpecific.WebView.GetEnableZoomControls(Element);
                Control.Settings.DisplayZoomControls = PlatformConfiguration.AndroidSpecific.WebView.GetDisplayZoomControls(Element);
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }

        private void Load()
        {
            // Only URL sources load here; Xamarin.Forms also loads the HTML of an
            // HtmlWebViewSource.
            if (Element.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
            {
                Control.LoadUrl(url.Url);
            }
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // No click listener is attached, so tapping never raises the element's Clicked
                    // as it does in Xamarin.Forms.
                    SetNativeControl(new global::Android.Widget.Button(Context));
                }
                Control.Text = e.NewElement.Text;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        [Obsolete("Use EntryRenderer(Context) instead.")]
        public EntryRenderer() : base(null)
        {
        }

        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // Text flows only from the element to the EditText here; Xamarin.Forms also
                    // copies typed text back to the element.
                    SetNativeControl(new global::Android.Widget.EditText(Context));
                }
                Control.Text = e.NewElement.Text;
                Control.Hint = e.NewElement.Placeholder;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            if (color.IsDefault)
            {
                return new global::Android.Graphics.Color(0, 0, 0, 0);
            }
            int c(double v) => (int)Math.Round(v * 255);
            return new global::Android.Graphics.Color(c(color.R), c(color.G), c(color.B), c(color.A));
        }
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context context, double dp)
        {
            return (float)Math.Round(dp * context.Resources.DisplayMetrics.Density);
        }
    }

    public static class BottomNavigationViewUtils
    {
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            bottomNavigationView.ShiftingMode = enableShiftMode;
            bottomNavigationView.ItemHorizontalTranslationEnabled = enableItemShiftMode;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    // A card whose background is a rounded GradientDrawable in the frame's colours.
    public class FrameRenderer : ViewRenderer<Frame, global::Android.Widget.FrameLayout>
    {
        private GradientDrawable background;

        public FrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    background = new GradientDrawable();
                    background.SetShape(ShapeType.Rectangle);
                    // A plain FrameLayout in this stub, so the frame's shadow has no effect;
                    // Xamarin.Forms' AppCompat FrameRenderer is itself a CardView.
                    var card = new global::Android.Widget.FrameLayout(Context);
                    card.SetBackground(background);
                    SetNativeControl(card);
                }
                UpdateBackground();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Frame.CornerRadiusProperty.PropertyName || e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName
                || e.PropertyName == Frame.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
            }
        }

        private void UpdateBackground()
        {
            var radius = Element.CornerRadius < 0 ? 5f : Element.CornerRadius;
            background.SetCornerRadius(Context.ToPixels(radius));
            background.SetColor(Element.BackgroundColor.IsDefault ? new global::Android.Graphics.Color(255, 255, 255, 255) : Element.BackgroundColor.ToAndroid());
            if (!Element.BorderColor.IsDefault)
            {
                background.SetStroke(3, Element.BorderColor.ToAndroid());
            }
        }
    }
}
