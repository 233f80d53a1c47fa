// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Graphics(.Drawables) and Android.Util:
// native views that keep what is set on them (text, background, padding, children, all caps), menus, drawables, display
// metrics, and a LayoutInflater that builds views from the head's layout XML (Resources/layout next to its assembly).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Bitmap
    {
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Graphics;

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3
    }

    public class Drawable
    {
        public virtual string Describe() => GetType().Name;
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public Color? Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color? StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetColor(Color color) => Color = color;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
            CornerRadii = null;
        }

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;

        public override string Describe()
        {
            var radius = CornerRadii != null
                ? "radii=" + string.Join(",", CornerRadii.Select(r => r.ToString(CultureInfo.InvariantCulture)))
                : "radius=" + CornerRadius.ToString(CultureInfo.InvariantCulture);
            var stroke = StrokeColor.HasValue ? " stroke=" + StrokeWidth + " " + StrokeColor : "";
            return Shape.ToString().ToLowerInvariant() + " " + radius + stroke + (Color.HasValue ? " fill=" + Color : "");
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed values, density 2 on a 720×1280 screen; on a device these come from the actual
        /// display.
        /// </summary>
        public float Density { get; set; } = 2f;
        public int DensityDpi { get; set; } = 320;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Every unit but Px is multiplied by Density, so 4 dip and 4 sp both give 8 px;
            // Android scales sp by ScaledDensity, which follows the user's font size.
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }
}

namespace Android.Views
{
    using Android.Content;

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public int BackgroundResource { get; private set; }

        /// <summary>
        /// Defaults to MatchParent by WrapContent; on Android a view has no layout parameters until
        /// a parent or inflater sets them.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackground(Android.Graphics.Drawables.Drawable background) => Background = background;

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            // Keeps only the id and clears Background, whereas Android loads the resource, and
            // Background then returns that drawable.
            Background = null;
        }

        /// <summary>
        /// A view of another type gives null here; Xamarin.Android's cast throws instead.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        // Plumbing for the phone: a short text of what was set on the view.
        public virtual string Describe()
        {
            var parts = new List<string>();
            if (Background != null)
            {
                parts.Add("background=" + Background.Describe());
            }
            if (BackgroundResource != 0)
            {
                parts.Add("background=@" + Android.Runtime.ResourceIdManager.NameOf(BackgroundResource)?.Name);
            }
            if (PaddingLeft != 0 || PaddingTop != 0 || PaddingRight != 0 || PaddingBottom != 0)
            {
                parts.Add($"padding={PaddingLeft},{PaddingTop},{PaddingRight},{PaddingBottom}");
            }
            return string.Join("; ", parts);
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            // A child that already has a parent is moved silently; Android throws
            // IllegalStateException for that.
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsChecked { get; }
        int Icon { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetChecked(bool isChecked);
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);
    }

    public class LayoutInflater
    {
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        // Reads Resources/layout/<name>.xml beside the assembly that holds the Resource class.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var entry = Android.Runtime.ResourceIdManager.NameOf(resource);
            if (entry == null || entry.Type != "layout")
            {
                throw new InvalidOperationException("Resource ID #0x" + resource.ToString("x") + " is not a layout");
            }
            var folder = Path.GetDirectoryName(entry.Assembly.Location);
            var file = Path.Combine(folder, "Resources", "layout", entry.Name + ".xml");
            var view = Build(XDocument.Load(file).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private View Build(XElement element)
        {
            var name = element.Name.LocalName;
            var type = name.Contains(".") ? Type.GetType(name) : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null)
            {
                throw new InvalidOperationException("Binary XML: error inflating class " + name);
            }
            var view = (View)Activator.CreateInstance(type, context);
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == AndroidNs))
            {
                Apply(view, attribute.Name.LocalName, attribute.Value);
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }
            return view;
        }

        /// <summary>
        /// Only these attributes are applied; a background given as a color, and any other
        /// attribute, is ignored, where Android would set a ColorDrawable.
        /// </summary>
        private void Apply(View view, string name, string value)
        {
            switch (name)
            {
                case "id":
                    view.Id = Reference(value);
                    break;
                case "text":
                    if (view is Android.Widget.TextView text)
                    {
                        text.Text = value;
                    }
                    break;
                case "background":
                    if (value.StartsWith("@"))
                    {
                        view.SetBackgroundResource(Reference(value));
                    }
                    break;
                case "layout_width":
                    view.LayoutParameters.Width = Size(value);
                    break;
                case "layout_height":
                    view.LayoutParameters.Height = Size(value);
                    break;
                case "padding":
                    var p = Size(value);
                    view.SetPadding(p, p, p, p);
                    break;
            }
        }

        private static int Reference(string value)
        {
            var parts = value.TrimStart('@', '+').Split('/');
            return Android.Runtime.ResourceIdManager.IdOf(parts[0], parts[1]);
        }

        private int Size(string value)
        {
            if (value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            if (value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            var number = float.Parse(value.TrimEnd('d', 'p', 'x', 's'), CultureInfo.InvariantCulture);
            // The cast truncates, where Android rounds to the nearest pixel: "12.3dp" at density 2
            // is 24.6, giving 24 here and 25 on a device.
            return value.EndsWith("px") ? (int)number : (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, number, context.Resources.DisplayMetrics);
        }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public bool AllCaps { get; private set; }

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        public override string Describe()
        {
            var rest = base.Describe();
            return "text=\"" + Text + "\"; allcaps=" + AllCaps.ToString().ToLowerInvariant() + (rest.Length > 0 ? "; " + rest : "");
        }
    }

    // Android's buttons show their text in capitals unless told otherwise.
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            SetAllCaps(true);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            // A fixed 4 dp padding, 8 px at density 2; on Android an EditText's padding comes from
            // its themed background.
            var pad = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 4, context.Resources.DisplayMetrics);
            SetPadding(pad, pad, pad, pad);
        }

        public string Hint { get; set; }

        public override string Describe() => base.Describe().Replace("; allcaps=false", "");
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }
}
