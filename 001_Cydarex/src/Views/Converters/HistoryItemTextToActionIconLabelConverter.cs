/*
 * Picks a label style from a history item's action status: the exact string "Missing" gives the
 * AddIconFont style, while any other string, a non-string value or null gives EditIconFont.
 * ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class HistoryItemTextToActionIconLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string interactionHistoryActionStatus)
            {
                if (interactionHistoryActionStatus == "Missing")
                    return App.GetResource<Style>("AddIconFont");
                else
                    return App.GetResource<Style>("EditIconFont");
            }

            return App.GetResource<Style>("EditIconFont");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
