/*
 * Maps a task status to an embedded SVG icon path for one-way bindings; binding back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// A task status (Locked, Open, Complete, Verifying) as its status icon.
    /// </summary>
    public class TastStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching uses ToString() and is case-sensitive, so "Open", "complete", null or any
            // unlisted value all fall to the empty icon. Unlike ChecklistStage.GetStepIconSource,
            // there is no case-insensitive parse here.
            switch (value?.ToString())
            {
                case "Locked":
                    return "resource://VirtualTracker.Resources.Icons.task-status-locked-icon.svg";
                case "Complete":
                    return "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
                case "Verifying":
                    return "resource://VirtualTracker.Resources.Icons.icon-status-icon-loading.svg";
                default:
                    return "resource://VirtualTracker.Resources.Icons.task-status-empty-icon.svg";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
