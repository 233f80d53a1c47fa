/*
 * Turns a Xamarin.Forms Color into hex text. Each component is clamped to 0..1 and rounded onto
 * 0..255; for example, 0.5 becomes 128 and is written as 80.
 */
using System;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public static class ColorHelpers
    {
        /// <summary>
        /// "#rrggbb" (lower case) of an opaque colour, "#aarrggbb" otherwise.
        /// </summary>
        public static string GetHexString(Color color)
        {
            int r = ToByte(color.R), g = ToByte(color.G), b = ToByte(color.B), a = ToByte(color.A);
            return a == 255 ? $"#{r:x2}{g:x2}{b:x2}" : $"#{a:x2}{r:x2}{g:x2}{b:x2}";
        }

        private static int ToByte(double component)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
        }
    }
}
