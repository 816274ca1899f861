/*
 * Turns dates into the short day and month labels, the week and month date ranges, the next 9 AM
 * reminder time and the relative "ago" text. GetDatesOfWeek and GetDatesOfMonth build lists of
 * midnight dates. IsOutsideLastCollectionPeriod checks an entry date against those lists, using
 * the retailer's collection type to pick the period. Every member is static and the name arrays
 * are shared read-only lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cydarex.Enums;
using Cydarex.Models.Entities;

namespace Cydarex.Utitlities
{
    public class DateTimeUtil
    {
        /// <summary>
        /// Indexed by (int)DayOfWeek, which runs from Sunday = 0 to Saturday = 6, so the array must
        /// start with Sunday.
        /// </summary>
        private static string[] _dayOfWeekHeaderList = new string[] { "Su", "M", "Tu", "W", "Th", "F", "Sa" };

        /// <summary>
        /// Entry i holds month i + 1, matching the month - 1 lookups below.
        /// </summary>
        private static string[] _shortMonthNames = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "June", "July", "Aug", "Sept", "Oct", "Nov", "Dec" };
        private static string[] _longMonthNames = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        public static string GetDayOfWeekShort(DateTime date)
        {
            return _dayOfWeekHeaderList[(int)date.DayOfWeek];
        }

        /// <summary>
        /// Returns true unless entryDate is one of the dates of the previous week (daily and weekly
        /// retailers) or the previous calendar month (monthly retailers). Contains compares the
        /// full DateTime, and the generated dates are all at midnight, so an entryDate with a time
        /// part never matches and counts as outside.
        /// </summary>
        public static bool IsOutsideLastCollectionPeriod(DateTime entryDate, RetailerEntity retailer)
        {
            bool result = false;

            switch (retailer.CollectionType)
            {
                case SaleCollectionType.DailyInput:
                    {
                        // Going back seven days from today and then walking back to the retailer's
                        // first weekday gives the whole week before the current one.
                        var lastWeekDates = GetDatesOfWeek(DateTime.Today.AddDays(-7), ((DailySalesRetailerEntity)retailer).FirstDayOfWeek);
                        result = lastWeekDates.Contains(entryDate);
                    }
                    break;

                case SaleCollectionType.WeeklyInput:
                    {
                        var lastWeekDates = GetDatesOfWeek(DateTime.Today.AddDays(-7), ((WeeklySalesRetailerEntity)retailer).FirstDayOfWeek);
                        result = lastWeekDates.Contains(entryDate);
                    }
                    break;

                case SaleCollectionType.MonthlyInput:
                    {
                        // Moving to the 1st of the month before subtracting a month keeps the
                        // month step valid. For example, 31 March becomes 1 March and then 1
                        // February.
                        DateTime currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                        DateTime lastMonth = currentMonth.AddMonths(-1);
                        IEnumerable<DateTime> datesInMonth = GetDatesOfMonth(lastMonth.Month, lastMonth.Year);
                        result = datesInMonth.Contains(entryDate);
                    }
                    break;

                default:
                    {
                        // Any other collection type is rejected with an exception rather than
                        // treated as inside or outside.
                        throw new Exception("Invalid Collection Type");
                    }
            }

            return !result;
        }
        /// <summary>
        /// Month must be 1 to 12, or the DateTime constructor throws. For February 2024 this yields
        /// 29 midnight dates. The sequence is lazy and is rebuilt on each enumeration.
        /// </summary>
        public static IEnumerable<DateTime> GetDatesOfMonth(int month, int year)
        {
            var firstDay = new DateTime(year, month, 1);
            var numberOfDays = DateTime.DaysInMonth(year, month);
            var days = Enumerable.Range(0, numberOfDays).Select(d => firstDay.AddDays(d));
            return days;
        }

        public static IEnumerable<DateTime> GetDatesOfWeek(DateTime entryDate, DayOfWeek firstDayOfWeek)
        {
            var firstDay = entryDate;

            // Steps back at most six days. For example, a Wednesday entry with a Monday start goes
            // back two days and yields Monday to Sunday.
            while (firstDay.DayOfWeek != firstDayOfWeek)
            {
                firstDay = firstDay.AddDays(-1);
            }

            var days = Enumerable.Range(0, 7).Select(d => firstDay.AddDays(d));
            return days;
        }

        /// <summary>
        /// Gets the short month name by index.
        /// </summary>
        /// <returns>The short month name by index.</returns>
        /// <param name="month">Month.</param>
        public static string GetMonthShortName(int month)
        {
            // Valid input is 1 to 12. Anything else is outside the array and throws
            // IndexOutOfRangeException.
            return _shortMonthNames[month - 1];
        }

        /// <summary>
        /// Gets the long month name by index.
        /// </summary>
        /// <returns>The long month name by index.</returns>
        /// <param name="month">Month.</param>
        public static string GetMonthLongName(int month)
        {
            return _longMonthNames[month - 1];
        }

        /// <summary>
        /// Gets the next date, at 9 AM, that falls on the given day of week.
        /// </summary>
        /// <returns>The notification notify date time.</returns>
        /// <param name="dayOfWeek">Day of week.</param>
        public static DateTime GetNotificationNotifyDateTime(DayOfWeek dayOfWeek = DayOfWeek.Sunday)
        {
            // Today at 09:00 local time. When today already matches, the result is the same
            // weekday next week, even if 9 AM has not yet passed. Otherwise it moves forward one
            // to six days, so a Wednesday asking for Sunday gives the Sunday four days later.
            DateTime result = DateTime.Today.AddHours(9);

            if (result.DayOfWeek == dayOfWeek)
            {
                result = result.AddDays(7);
            }
            else
            {
                while (result.DayOfWeek != dayOfWeek)
                {
                    result = result.AddDays(1);
                }
            }

            return result;
        }


        /// <summary>
        /// Gets the humanized elapsed time.
        /// </summary>
        /// <returns>The humanized elapsed time.</returns>
        /// <param name="referenceDate">Reference date.</param>
        public static string GetHumanizedElapsedTime(DateTime referenceDate)
        {

            // The reference is converted to UTC so that its ticks can be subtracted from UtcNow.
            // The thresholds use the absolute number of seconds.
            DateTime referenceUniversalTime = DateTime.SpecifyKind(referenceDate.ToUniversalTime(), DateTimeKind.Utc);
            var difference = new TimeSpan((DateTime.UtcNow.Ticks - referenceUniversalTime.Ticks));
            var differenceInSeconds = Math.Abs(difference.TotalSeconds);

            if (differenceInSeconds < 60)
            {
                return difference.Seconds == 1 ? "one second ago" : difference.Seconds + " seconds ago";
            }

            if (differenceInSeconds < 120)
            {
                return "a minute ago";
            }

            // Between 120 and 2699 seconds the Minutes component is shown, so 2699 seconds reads
            // "44 minutes ago". From 2700 seconds (45 minutes) it switches to "an hour ago".
            if (differenceInSeconds < 2700)
            {
                return difference.Minutes + " minutes ago";
            }

            if (differenceInSeconds < 5400)
            {
                return "an hour ago";
            }

            if (differenceInSeconds < 86400)
            {
                return difference.Hours + " hours ago";
            }

            if (differenceInSeconds < 172800)
            {
                return "yesterday";
            }

            if (differenceInSeconds < 2592000)
            {
                return difference.Days + " days ago";
            }

            if (differenceInSeconds < 31104000)
            {
                // 2592000 and 31104000 seconds are 30 and 360 days. With 30-day months, 100 days
                // gives floor(100 / 30) = 3 and reads "3 months ago".
                int differenceInMonths = Convert.ToInt32(Math.Floor((double)difference.Days / 30));

                return differenceInMonths <= 1 ? "one month ago" : differenceInMonths + " months ago";
            }

            // From 360 days on, years use 365-day division. Anything under 730 days floors to 0 or
            // 1 and reads "one year ago".
            int differenceInYears = Convert.ToInt32(Math.Floor((double)difference.Days / 365));

            return differenceInYears <= 1 ? "one year ago" : differenceInYears + " years ago";
        }
    }
}
