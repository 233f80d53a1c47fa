// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): value types and enums the project uses (Color, Thickness, GridLength, LayoutOptions, ...).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        readonly bool isSet;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            isSet = true;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public bool IsDefault => !isSet;
        /// <summary>
        /// Default is the all-zero struct here, so R, G, B and A all read 0, while IsDefault is
        /// true; in Xamarin.Forms, Color.Default has all four channels at -1.
        /// </summary>
        public static Color Default => default(Color);
        /// <summary>
        /// Only these seven named colors exist in this stub, and the XAML converter looks color
        /// names up here. Xamarin.Forms defines the full set of named colors.
        /// </summary>
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Navy = FromHex("#000080");
        public static readonly Color WhiteSmoke = FromHex("#F5F5F5");

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public static Color FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Default;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                var e = "";
                foreach (var c in hex)
                    e += new string(c, 2);
                hex = e;
            }
            uint v;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Default;
            if (hex.Length == 6)
                return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, 255);
            if (hex.Length == 8)
                return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255);
            return Default;
        }

        public string ToHex()
        {
            int c(double d) => (int)Math.Round(d * 255);
            return $"#{c(A):X2}{c(R):X2}{c(G):X2}{c(B):X2}";
        }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        /// <summary>
        /// Gives "Default" or the #AARRGGBB hex here. Xamarin.Forms formats a Color as a bracketed
        /// list of A, R, G, B, hue, saturation and luminosity.
        /// </summary>
        public override string ToString() => IsDefault ? "Default" : ToHex();
        public override bool Equals(object obj) => obj is Color c && c.isSet == isSet && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R, G, B, A, isSet).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct CornerRadius
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public CornerRadius(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight;
        }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
        public override string ToString() => $"{TopLeft},{TopRight},{BottomLeft},{BottomRight}";
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Takes any value here, unlike Xamarin.Forms, which throws ArgumentException for a
        /// negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absolute) => new GridLength(absolute);
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);

        public static GridLength Parse(string s)
        {
            s = (s ?? "").Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return Auto;
            if (s.EndsWith("*"))
            {
                var n = s.Substring(0, s.Length - 1);
                return new GridLength(n.Length == 0 ? 1 : double.Parse(n, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum TextType { Text, Html }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SelectionMode { None, Single, Multiple }
    public enum SeparatorVisibility { Default, None }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    [Flags]
    public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }
    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }
}
