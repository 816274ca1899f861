/*
 * Adds a display string for the event's dates, rebuilt on every read of DateText.
 */
using System;

namespace Cydarex.Models.ItemModels.EventsModel
{
    public class EventDataModel : EventData
    {
        public string DateText => SetDateText();

        private string SetDateText()
        {
            string datetext = string.Empty;
            // Formats with the current culture as the full month name plus a two-digit day.
            string startDate = StartDate.ToString("MMMM dd");
            string endDate = EndDate.ToString("MMMM dd");
            string startWeekDay = StartDate.ToString("dddd");
            string endWeekDay = EndDate.ToString("dddd");

            // Compares the full date and time, so only an exact match gives the single-day text;
            // the same day at different times still yields the range form, with the same month and
            // day on both sides.
            int result = DateTime.Compare(EndDate, StartDate);
            if (result == 0)
            {
                datetext = startDate + " (" + startWeekDay + ")";
            }
            else
            {
                datetext = (startDate + " - " + endDate + " (" + startWeekDay + " - " + endWeekDay + ")");
            }

            return datetext;
        }
    }
}
