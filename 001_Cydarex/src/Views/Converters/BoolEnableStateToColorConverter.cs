/*
 * Maps an enabled flag to a colour using built-in colours, not app resources: true gives Black and
 * false gives LightGray, while a non-bool value and ConvertBack give Black.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolEnableStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isEnabled) return isEnabled ? Color.Black : Color.LightGray;
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.Black;
        }
    }
}
