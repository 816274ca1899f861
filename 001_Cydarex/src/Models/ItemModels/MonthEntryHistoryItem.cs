/*
 * Extends a month's turnover entries with display text and with participation and disabled flags.
 */
using Cydarex.Models.Entities;

namespace Cydarex.Models.ItemModels
{
    public class MonthEntryHistoryItem : TurnoverMonthEntryEntity
    {
        public string MonthShortName { get; set; }

        public string HistoryItemDisplayText { get; set; }

        public bool IsParticipantForTheMonth { get; set; }
        
        /// <summary>
        /// True only on an exact, case-sensitive match with Missing.
        /// </summary>
        public bool IsMissing => HistoryItemDisplayText == "Missing";

        public bool IsDisabledItem { get; set; }
    }
}
