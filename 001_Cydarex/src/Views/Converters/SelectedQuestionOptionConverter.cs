/*
 * Combines three bound values, in the order chat id, message id and selected option, into a
 * SelectedQuestionOption holding each one's ToString() text. If any of the three is null the
 * result is null; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;

namespace Cydarex.Views.Converters
{
    public class SelectedQuestionOptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] != null && values[1] != null && values[2] != null && values.Length == 3)
            {
                // For example, values 7, "m1" and "Yes" become ChatId "7", MessageId "m1" and
                // SelectedOption "Yes".
                var ChatId = values[0].ToString();
                var MessageId = values[1].ToString();
                var SelectedOption = values[2].ToString();

                return new SelectedQuestionOption
                {
                    ChatId = ChatId,
                    MessageId = MessageId,
                    SelectedOption = SelectedOption
                };
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
