/*
 * Scales a bound int by a factor from GetParameter and rounds to an int; ConvertBack divides by
 * the same factor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class SizeToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int. With value 3 and parameter "1.5", 4.5 rounds to even,
            // giving 4.
            return (int)Math.Round((int)value * GetParameter(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is an unrounded double: 100 with the default factor 50 gives 2.0.
            return (int)value / GetParameter(parameter);
        }

        private double GetParameter(object parameter)
        {
            if (parameter is double) return (double)parameter;
            if (parameter is int) return (int)parameter;
            if (parameter is string) return double.Parse((string)parameter);

            return 50;
        }
    }
}
