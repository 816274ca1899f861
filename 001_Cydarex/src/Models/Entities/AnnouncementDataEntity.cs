/*
 * Groups a page of announcement items with a NextToken string and the time of the last update.
 */
using System;
using System.Collections.Generic;

namespace Cydarex.Models.Entities
{
    public class AnnouncementDataEntity
    {
        public string NextToken { get; set; }
        public List<AnnouncementDataItemEntity> AnnouncementItems { get; set; }

        public DateTime LastUpdateTime { get; set; }
    }
}
