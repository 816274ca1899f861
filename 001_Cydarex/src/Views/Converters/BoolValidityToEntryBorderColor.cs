/*
 * Colours an entry border by validity: true gives the DarkGray resource and false the Red2
 * resource. A non-bool value yields Color.Default, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolValidityToEntryBorderColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isValid)
            {
                return isValid ? App.GetResource<Color>("DarkGray") : App.GetResource<Color>("Red2");
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
