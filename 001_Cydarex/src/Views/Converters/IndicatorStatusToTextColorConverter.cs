/*
 * Chooses day indicator text colour: Missing gives Black, while every other status gives White,
 * including Completed and HasIssue on their Green2 and Red2 fills. Non-status input and
 * ConvertBack give Black.
 */
using System;
using System.Globalization;
using Cydarex.Enums;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class IndicatorStatusToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DayIndicatorStatus status)
                return status == DayIndicatorStatus.Missing ? App.GetResource<Color>("Black") : App.GetResource<Color>("White");
            return App.GetResource<Color>("Black");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.GetResource<Color>("Black");
        }
    }
}
