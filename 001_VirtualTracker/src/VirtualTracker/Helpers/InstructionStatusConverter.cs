/*
 * Converts between an instruction's completion and the values bound to it: a background colour, a
 * bool, an int status or a Status constant. IsComplete reads completion from several input shapes,
 * and both directions choose their output from targetType.
 */
using System;
using System.Globalization;
using VirtualTracker.Constants;
using VirtualTracker.Models;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class InstructionStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var complete = IsComplete(value);
            // A Color target gets a fixed tint for complete items and white otherwise.
            if (targetType == typeof(Color))
            {
                return complete ? Color.FromHex("#E9F3EC") : Color.White;
            }
            // Parameter "Inprogress" (any case) inverts the bool, so an incomplete item gives
            // true.
            return string.Equals(parameter as string, "Inprogress", StringComparison.OrdinalIgnoreCase) ? !complete : complete;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value counts as not complete.
            var complete = value is bool b && b;
            if (targetType == typeof(int))
            {
                return (int)(complete ? InstructionStatus.Completed : InstructionStatus.NotCompleted);
            }
            return complete ? Status.Completed : Status.Open;
        }

        private static bool IsComplete(object value)
        {
            switch (value)
            {
                case TaskInstruction instruction:
                    return instruction.InstructionStatus;
                case ScreeningInstructionResponse screening:
                    return screening.Status == (int)InstructionStatus.Completed;
                case int status:
                    return status == (int)InstructionStatus.Completed;
                case bool done:
                    return done;
                default:
                    // Any other value, null included, is complete only when it is a string equal
                    // to Status.Completed ignoring case.
                    return string.Equals(value as string, Status.Completed, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
