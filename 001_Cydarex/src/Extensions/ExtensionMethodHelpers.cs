using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Cydarex.Infrastructure;
using Cydarex.Utitlities;
using Newtonsoft.Json;

namespace Cydarex.Extensions
{
    /// <summary>
    /// General helpers: amounts in the retailer's culture, JSON, dates and collections.
    /// </summary>
    public static class ExtensionMethodHelpers
    {
        #region Amounts

        /// <summary>
        /// The culture of the signed-in retailer (the device culture until the retailer is known).
        /// </summary>
        private static CultureInfo RetailerCulture => App.RetailerInfo?.CultureInfo ?? CultureInfo.CurrentCulture;

        /// <summary>
        /// Returns the plain number of an amount typed or shown in the retailer's culture ("1,234.50" -> "1234.50"):
        /// currency symbol, group separators and spaces are removed and the decimal separator becomes ".".
        /// Any other character is kept, so a text that is not an amount stays one that does not parse.
        /// </summary>
        public static string UnformattedAmount(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            var numberFormat = RetailerCulture.NumberFormat;
            var text = input.Trim();

            if (!string.IsNullOrEmpty(numberFormat.CurrencySymbol))
            {
                text = text.Replace(numberFormat.CurrencySymbol, string.Empty);
            }

            var result = new StringBuilder();
            for (var index = 0; index < text.Length; index++)
            {
                if (char.IsWhiteSpace(text[index]))
                {
                    continue;
                }

                if (IsAt(text, index, numberFormat.NumberDecimalSeparator))
                {
                    result.Append('.');
                    index += numberFormat.NumberDecimalSeparator.Length - 1;
                    continue;
                }

                if (IsAt(text, index, numberFormat.NumberGroupSeparator))
                {
                    index += numberFormat.NumberGroupSeparator.Length - 1;
                    continue;
                }

                result.Append(text[index]);
            }

            return result.ToString();
        }

        /// <summary>
        /// A money amount in the retailer's culture, with group separators and two decimals ("1,234.50").
        /// </summary>
        public static string CultureFormattedAmount(this decimal amount)
        {
            return amount.ToString("N2", RetailerCulture);
        }

        /// <summary>
        /// A count in the retailer's culture, with group separators ("1,234").
        /// </summary>
        public static string CultureFormattedAmount(this int amount)
        {
            return amount.ToString("N0", RetailerCulture);
        }

        private static bool IsAt(string text, int index, string part)
        {
            return !string.IsNullOrEmpty(part) && string.CompareOrdinal(text, index, part, 0, part.Length) == 0;
        }

        #endregion

        #region Json

        public static T ToDeserializedObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #endregion

        #region Dates

        /// <summary>
        /// A readable date ("Monday 4 May 2020"); with the time: "Today 14:05", "Yesterday 14:05" or "4 May 2020 14:05".
        /// </summary>
        public static string Friendly(this DateTime date, bool includeTime = false)
        {
            var culture = CultureInfo.InvariantCulture;

            if (!includeTime)
            {
                return date.ToString("dddd d MMMM yyyy", culture);
            }

            string day;
            if (date.Date == DateTime.Today)
            {
                day = "Today";
            }
            else if (date.Date == DateTime.Today.AddDays(-1))
            {
                day = "Yesterday";
            }
            else
            {
                day = date.ToString("d MMMM yyyy", culture);
            }

            return $"{day} {date.ToString("HH:mm", culture)}";
        }

        /// <summary>
        /// A UTC date (or one of unspecified kind, as the backends send) in the device's local time.
        /// </summary>
        public static DateTime ToLocalDateTime(this DateTime date)
        {
            return date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
        }

        public static string GetHumanizedElapsedTime(this DateTime date)
        {
            return DateTimeUtil.GetHumanizedElapsedTime(date);
        }

        #endregion

        #region Collections

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// True when at least one of the aggregate tasks failed.
        /// </summary>
        public static bool HasError(this IEnumerable<AggregateTaskResult> results)
        {
            return results != null && results.Any(r => !string.IsNullOrWhiteSpace(r?.ErrorMessage));
        }

        #endregion
    }
}
