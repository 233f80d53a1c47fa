using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// A title with the first letter of each word in capitals ("review first day schedule" → "Review First Day Schedule").
    /// </summary>
    public class CapitalizeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
            {
                return value;
            }
            var letters = text.ToCharArray();
            for (int i = 0; i < letters.Length; i++)
            {
                if (i == 0 || char.IsWhiteSpace(letters[i - 1]))
                {
                    letters[i] = char.ToUpper(letters[i], culture ?? CultureInfo.CurrentCulture);
                }
            }
            return new string(letters);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
