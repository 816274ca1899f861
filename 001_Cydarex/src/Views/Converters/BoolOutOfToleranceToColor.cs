/*
 * Turns an out-of-tolerance flag into a colour: true gives the Red2 resource, while false, any
 * non-bool value and ConvertBack give Black.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public partial class BoolOutOfToleranceToColorConverter : IValueConverter
    {
        /// <summary>
        /// Black is resolved once in the constructor, so App resources must be loadable when the
        /// converter is built; Red2 is looked up on each Convert call.
        /// </summary>
        readonly Color defaultColor;

        public BoolOutOfToleranceToColorConverter()
        {
            defaultColor = App.GetResource<Color>("Black");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color hasIssueColor = App.GetResource<Color>("Red2");

            if (value is bool isOutOfTolerance)
            {
                return isOutOfTolerance ? hasIssueColor : defaultColor;
            }

            return defaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return defaultColor;
        }
    }
}
