/*
 * Highlights a selected item: true gives the Primary1 resource, while false or a non-bool value
 * gives White. Both resources are fetched on every call, and ConvertBack returns Color.Default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolSelectedToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color whiteColor = App.GetResource<Color>("White");
            Color primaryColor = App.GetResource<Color>("Primary1");

            if (value is bool isSelected)
            {
                return isSelected ? primaryColor : whiteColor;
            }

            return whiteColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.Default;
        }
    }
}
