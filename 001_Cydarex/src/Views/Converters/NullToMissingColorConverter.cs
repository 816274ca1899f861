/*
 * Flags missing data: null or a blank string gives Red2. Any other value gives the converter
 * parameter if it is a Color, otherwise LightGray; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class NullToMissingColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whitespace-only strings count as missing, not just empty ones.
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
                return App.GetResource<Color>("Red2");

            Color defaultColor = new Color();
            if (parameter != null && parameter is Color colorParameter)
                defaultColor = colorParameter;
            else
                return App.GetResource<Color>("LightGray");

            return defaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
