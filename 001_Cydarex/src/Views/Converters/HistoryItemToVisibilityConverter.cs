/*
 * Shows a month entry history item only when it is a participant for the month and not a disabled
 * item; any other bound value, including null, yields null rather than false.
 */
using System;
using System.Globalization;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class HistoryItemToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MonthEntryHistoryItem historyItem)
            {
                return historyItem.IsParticipantForTheMonth && !historyItem.IsDisabledItem;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
