/*
 * Describes one date's entries as a list of EntryContract items, with a closed flag and an
 * IsClosedInfo string.
 */
using System;
using System.Collections.Generic;

namespace Cydarex.Webservice.Contracts
{
    public class DayEntryContract
    {
        public DateTime EntryDate { get; set; }
        public IEnumerable<EntryContract> EntryList { get; set; }
        public bool IsClosed { get; set; }
        public string IsClosedInfo { get; set; }
    }
}
