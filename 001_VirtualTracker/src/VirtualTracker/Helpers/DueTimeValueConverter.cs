/*
 * Formats a DateTimeOffset or DateTime as due-date text; any other value, null included, gives
 * null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// A due date as "Due Mon d".
    /// </summary>
    public class DueTimeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTimeOffset offset)
            {
                // The invariant culture keeps English month names whatever the device language, so
                // a date of 5 March gives "Due Mar 5".
                return "Due " + offset.ToString("MMM d", CultureInfo.InvariantCulture);
            }
            return value is DateTime date ? "Due " + date.ToString("MMM d", CultureInfo.InvariantCulture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
