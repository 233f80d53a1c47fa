/*
 * Gives true for a collection with at least one item; for any other value, it gives true when the
 * value is not null. Converting back throws.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class DigitalAccessToolsValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ICollection tools ? tools.Count > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
