/*
 * Flags a missing value: true gives Red2. False or a non-bool value gives the converter parameter
 * when it is a Color, otherwise LightGray; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolToMissingColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool hasIssue && hasIssue)
            {
                return App.GetResource<Color>("Red2");
            }

            Color defaultColor = App.GetResource<Color>("LightGray");
            // A parameter of any other type, such as a string, is ignored.
            if (parameter is Color colorParameter)
                defaultColor = colorParameter;

            return defaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
