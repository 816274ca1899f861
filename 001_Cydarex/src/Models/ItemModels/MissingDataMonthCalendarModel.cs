/*
 * One month of calendar weeks for a Month and Year; MonthName is taken from
 * DateTimeUtil.GetMonthLongName for that Month number.
 */
using System.Collections.Generic;
using Cydarex.Utitlities;

namespace Cydarex.Models.ItemModels
{
    public class MissingDataMonthCalendarModel
    {
        public int Month { get; set; }    
        
        public int Year { get; set; }

        public List<MissingDataCalendarWeekModel> MissingDataCalendarWeeks { get; set; }

        public string MonthName => DateTimeUtil.GetMonthLongName(Month);
    }
}
