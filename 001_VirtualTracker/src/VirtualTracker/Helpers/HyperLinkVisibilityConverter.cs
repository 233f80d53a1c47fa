/*
 * Reports whether the bound value is a string that parses as an absolute URI; null, non-strings
 * and relative paths such as "page/1" give false, and binding back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class HyperLinkVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Uri.TryCreate(value as string, UriKind.Absolute, out _);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
