/*
 * Chooses a font family name from a selection flag: true gives "FA-S", while false, a non-bool
 * value and ConvertBack all give "FA-R".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolToSelectedFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected)
            {
                return isSelected ? "FA-S" : "FA-R";
            }

            return "FA-R";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "FA-R";
        }
    }
}
