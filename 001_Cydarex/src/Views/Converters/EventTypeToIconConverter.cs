/*
 * Maps an event type name to the icon glyph stored under a matching string resource key. Matching
 * is an exact, case-sensitive comparison, so a name that differs only in case falls to the
 * fallback. Non-string input and unknown names both yield the CalendarCirclePlus glyph, the same
 * one used for NationalBankHoliday; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class EventTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string eventType)
                switch (eventType)
                {
                    // Several resource keys differ from the event names, for example Sports maps
                    // to Sport and Other to Others, so check both names when adding a type.
                    case "NationalBankHoliday":
                        return App.GetResource<string>("CalendarCirclePlus");
                    case "SchoolHoliday":
                        return App.GetResource<string>("School");
                    case "LocalNationalEvent":
                        return App.GetResource<string>("Flag");
                    case "Roadworks":
                        return App.GetResource<string>("RoadWork");
                    case "EventPromotion":
                        return App.GetResource<string>("EventParty");
                    case "AdvertisingMarketing":
                        return App.GetResource<string>("Ads");
                    case "Weather":
                        return App.GetResource<string>("Weather");
                    case "Sports":
                        return App.GetResource<string>("Sport");
                    case "CentreClosure":
                        return App.GetResource<string>("StoreClose");
                    case "SpoExtendedOpeningHours":
                        return App.GetResource<string>("Clock");
                    case "Other":
                        return App.GetResource<string>("Others");
                    case "Covid19Related":
                        return App.GetResource<string>("Covid");
                }
            // Reached for null, non-string values and any name not listed above.
            return App.GetResource<string>("CalendarCirclePlus");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
