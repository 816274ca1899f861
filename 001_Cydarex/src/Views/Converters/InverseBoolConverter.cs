/*
 * Negates a bound bool and returns null for anything else; ConvertBack hands the value back as
 * given, without negating it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool toInvert) return !toInvert;
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
