/*
 * Colours a border from error text: null or a blank string means no error and gives DarkGray,
 * while a non-blank string gives Red2; ConvertBack returns DarkGray.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class ErrorTextToBorderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var normalBorder = App.GetResource<Color>("DarkGray");
            var errorBorder = App.GetResource<Color>("Red2");

            if (value == null)
                return normalBorder;

            string str;
            // Only strings are tested for blankness, so any non-null value that isn't a string
            // also gets the error colour.
            if ((str = value as string) != null && string.IsNullOrWhiteSpace(str))
                return normalBorder;

            return errorBorder;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.GetResource<Color>("DarkGray");
        }
    }
}
