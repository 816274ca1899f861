/*
 * Colours a day indicator's background from its status: Completed gives Green2 and HasIssue gives
 * Red2, while any other status, a non-status value and ConvertBack give White.
 */
using System;
using System.Globalization;
using Cydarex.Enums;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class IndicatorStatusToBGColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing has no case of its own, so it takes the default branch and gets White,
            // behind the Black text IndicatorStatusToTextColorConverter gives it.
            if (value is DayIndicatorStatus status)
                switch (status)
                {
                    case DayIndicatorStatus.Completed:
                        return App.GetResource<Color>("Green2");
                    case DayIndicatorStatus.HasIssue:
                        return App.GetResource<Color>("Red2");
                    default:
                        return App.GetResource<Color>("White");
                }
            return App.GetResource<Color>("White");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.GetResource<Color>("White");
        }
    }
}
