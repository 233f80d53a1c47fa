using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Tasks of the journey are shown while the checklist is shown (IsCheckList).
    /// </summary>
    public class ChecklistTaskValueConverter : IValueConverter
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
