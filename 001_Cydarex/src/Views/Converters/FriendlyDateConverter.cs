/*
 * Renders a DateTime as a long date with an English ordinal suffix, built by GetFriendlyDate;
 * other values pass through unchanged, and ConvertBack returns its input as is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class FriendlyDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dt) return GetFriendlyDate(dt);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private static string GetFriendlyDate(DateTime dt)
        {
            string suffix;
            // Days 1, 21 and 31 take "st", 2 and 22 "nd", 3 and 23 "rd"; every other day,
            // including 11, 12 and 13, takes "th".
            switch (dt.Day)
            {
                case 1:
                case 21:
                case 31:
                    suffix = "st";
                    break;
                case 2:
                case 22:
                    suffix = "nd";
                    break;
                case 3:
                case 23:
                    suffix = "rd";
                    break;
                default:
                    suffix = "th";
                    break;
            }

            // Names come from the current culture; day 22 yields the weekday, the month name,
            // "22nd", then the four-digit year.
            return string.Format("{0:dddd} {1:MMMM} {2}{3} {0:yyyy}", dt, dt, dt.Day, suffix);
        }
    }
}
