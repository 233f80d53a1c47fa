using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Cuts a text to the length given as parameter (default 30), ending it with "...".
    /// </summary>
    public class TextTruncationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            var length = int.TryParse(parameter?.ToString(), out var max) ? max : 30;
            return text == null || text.Length <= length ? text : text.Substring(0, length).TrimEnd() + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
