/*
 * Maps a TaskInstruction, or a bare type string, to the embedded SVG icon path for its row.
 */
using System;
using System.Globalization;
using VirtualTracker.Models;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class InstructionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var instruction = value as TaskInstruction;
            // The type comes from the instruction, else from the value if it is a string, else
            // empty, and is lowercased for matching.
            var type = (instruction?.InstructionType ?? value as string ?? string.Empty).ToLowerInvariant();
            string icon;
            // Completion wins over type; after it come locked, information or content, link or
            // InstructionTypeID 2, and otherwise the unchecked box.
            if (instruction != null && instruction.InstructionStatus)
                icon = "ic-small-completed";
            else if (type == "locked")
                icon = "ic-small-locked";
            else if (type == "information" || type == "content")
                icon = "info_icon";
            else if (type == "link" || instruction?.InstructionTypeID == 2)
                icon = "ic-link";
            else
                icon = "check_off";
            return "resource://VirtualTracker.Resources.Icons." + icon + ".svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
