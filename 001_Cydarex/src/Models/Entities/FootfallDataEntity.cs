/*
 * Holds footfall summary items, the count as text, and an optional last update time that stays
 * null when unset.
 */
using System;
using System.Collections.Generic;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class FootfallDataEntity
    {
        public List<FootfallSummaryListData> FootfallDataItems { get; set; }
        
        public DateTime? LastUpdateTime { get; set; }

        public string FootfallCount { get; set; }
    }
}
