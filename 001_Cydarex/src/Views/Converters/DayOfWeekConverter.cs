/*
 * Formats a DateTime as its abbreviated weekday via the "ddd" pattern in the current culture,
 * except that Thursday always becomes "Thur"; other values pass through unchanged in both
 * directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class DayOfWeekConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dt) return dt.DayOfWeek == DayOfWeek.Thursday ? "Thur" : dt.ToString("ddd");
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
