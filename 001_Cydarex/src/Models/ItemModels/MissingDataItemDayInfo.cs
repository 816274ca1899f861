/*
 * One day cell of the missing-data calendar: an optional date plus missing, current-or-future and
 * participant flags.
 */
using System;
using Xamarin.Forms;

namespace Cydarex.Models.ItemModels
{
    public class MissingDataItemDayInfo
    {
        public DateTime? EntryDate { get; set; }
        
        /// <summary>
        /// Null when EntryDate has no value, otherwise the unpadded day of the month, so the 5th
        /// gives "5".
        /// </summary>
        public string DayNumber 
        { 
            get
            {
                string result = null;
                if (EntryDate.HasValue)
                {
                    result = EntryDate.Value.Day.ToString();
                }
                return result;
            } 
        }

        public bool IsMissing { get; set; }

        public bool IsCurrentOrFuture { get; set; }

        public bool IsParticipant { get; set; }
    }
}
