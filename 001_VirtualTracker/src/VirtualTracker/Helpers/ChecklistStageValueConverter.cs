using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Stage-level details inside a task are shown only while the checklist is not (IsCheckList inverted).
    /// </summary>
    public class ChecklistStageValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
