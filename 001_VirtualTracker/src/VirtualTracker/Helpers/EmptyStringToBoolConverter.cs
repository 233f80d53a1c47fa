/*
 * Turns a value into a bool saying whether it holds text, or the inverse when the parameter asks
 * for it; binding back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class EmptyStringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var empty = string.IsNullOrWhiteSpace(value as string);
            // Blank-is-true mode comes from a bool true parameter, or "0" or "true" in any case;
            // e.g. "" with "0" gives true, and "abc" with no parameter gives true.
            var whenEmpty = parameter is bool b ? b : parameter as string == "0" || string.Equals(parameter as string, "true", StringComparison.OrdinalIgnoreCase);
            return whenEmpty ? empty : !empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
