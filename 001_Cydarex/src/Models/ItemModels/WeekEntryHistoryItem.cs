/*
 * One week row of entry history: its period text, amount text, date span and a disabled flag.
 */
using System;

namespace Cydarex.Models.ItemModels
{
    public class WeekEntryHistoryItem
    {
		public string Period { get; set; }

		public string AmountDisplayText { get; set; }

        public bool IsDisabledItem { get; set; }

        /// <summary>
        /// True only on an exact, case-sensitive match with Missing.
        /// </summary>
        public bool IsMissing => AmountDisplayText == "Missing";

        public DateTime StartDate { get; set; }      

        public DateTime EndDate { get; set; }  
	}
}
