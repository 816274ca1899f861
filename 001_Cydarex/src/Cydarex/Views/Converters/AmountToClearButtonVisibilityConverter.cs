/*
 * Returns true only when a bound string, after UnformattedAmount is applied, parses as a double
 * equal to zero; ConvertBack always returns false.
 */
using System;
using System.Globalization;
using Cydarex.Extensions;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class AmountToClearButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string amountString)
            {
                var amount = amountString.UnformattedAmount();

                // TryParse uses the current culture, and a failed parse or a non-string value
                // gives false instead of throwing.
                if (double.TryParse(amount, out var parsedAmount))
                {
                    return parsedAmount == 0d;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
