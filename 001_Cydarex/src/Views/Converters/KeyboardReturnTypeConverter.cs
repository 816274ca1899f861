/*
 * Maps a done flag to the keyboard return key: true gives ReturnType.Default and false
 * ReturnType.Next, while non-bool values, and anything in ConvertBack, pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class KeyboardReturnTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isDone)
                return isDone ? ReturnType.Default : ReturnType.Next;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
