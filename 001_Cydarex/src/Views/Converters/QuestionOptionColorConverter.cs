/*
 * Colours a question option by its text, compared after lowercasing: "yes" in any case gives
 * Green2, "no" gives Red2, and any other string gives Primary4. Non-string input and ConvertBack
 * yield null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class QuestionOptionColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string choice)
            {
                return choice.ToLower() == "yes" ? App.GetResource<Color>("Green2") : choice.ToLower() == "no" ? App.GetResource<Color>("Red2") : 
                    App.GetResource<Color>("Primary4");
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
