/*
 * Returns the icon string stored under the Checked resource when the bound bool is true, and the
 * Unchecked resource for false, for any non-bool value and from ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class CheckBoxIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isChecked) return isChecked ? App.GetResource<string>("Checked") : App.GetResource<string>("Unchecked");
            return App.GetResource<string>("Unchecked");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.GetResource<string>("Unchecked");
        }
    }
}
