/*
 * Chooses text colour for the month-completed flag: true gives White, matching the Green2 fill
 * from BoolMonthDataCompletedToColorConverter, and false gives Black; non-bool input and
 * ConvertBack also give Black.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class BoolMonthDataCompletedToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isMonthDataCompleted)
            {
                return isMonthDataCompleted ? App.GetResource<Color>("White") : App.GetResource<Color>("Black");
            }

            return App.GetResource<Color>("Black");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.GetResource<Color>("Black");
        }
    }
}
