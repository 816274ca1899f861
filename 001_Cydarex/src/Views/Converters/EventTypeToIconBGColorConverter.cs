/*
 * Supplies an event icon's background colour. Both branches of the EventPromotion test resolve
 * Primary8, so any input, including null, yields Primary8, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class EventTypeToIconBGColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string eventType)
                return eventType == "EventPromotion" ? App.GetResource<Color>("Primary8") : App.GetResource<Color>("Primary8");
            else
                return App.GetResource<Color>("Primary8");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
