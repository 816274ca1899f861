/*
 * Picks a fill colour from a month-completed flag: true gives the Green2 resource and false the
 * White resource, while a non-bool value yields null, as does ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolMonthDataCompletedToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isMonthDataCompleted)
            {
                // Both resources are looked up on each call, though only one is returned.
                Color completed = App.GetResource<Color>("Green2");
                Color missed = App.GetResource<Color>("White");

                return isMonthDataCompleted ? completed : missed;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
