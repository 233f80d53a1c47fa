/*
 * Converts a binding value to a bool for visibility: only a boxed true gives true, so null and
 * non-bool values hide. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Visible when the value is true.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
