/*
 * One calendar row of seven day slots, first to seventh; this class does not fix which weekday
 * each slot stands for.
 */
namespace Cydarex.Models.ItemModels
{
    public class MissingDataCalendarWeekModel
    {
        public MissingDataItemDayInfo FirstDayInfo { get; set; }
        public MissingDataItemDayInfo SecondDayInfo { get; set; } 
        public MissingDataItemDayInfo ThirdDayInfo { get; set; }
        public MissingDataItemDayInfo FourthDayInfo { get; set; }
        public MissingDataItemDayInfo FifthDayInfo { get; set; }
        public MissingDataItemDayInfo SixthDayInfo { get; set; }
        public MissingDataItemDayInfo SeventhDayInfo { get; set; }
    }
}
