/*
 * Yields true when a bound value has something to show: a List<string> must hold an item, a string
 * must be non-empty and anything else non-null; ConvertBack returns the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<string> list)
            {
                return list != null && list.Any();
            }

            // IsNullOrEmpty, so a string of spaces still counts as present.
            if (value is string str)
                return !string.IsNullOrEmpty(str);

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
