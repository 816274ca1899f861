/*
 * Groups a page of news feed items with a NextToken string and the last update time.
 */
using System;
using System.Collections.Generic;

namespace Cydarex.Models.Entities
{
    public class NewsFeedDataEntity
    {
        public string NextToken { get; set; }
        public List<NewsFeedDataItemEntity> NewsFeedItems { get; set; }

        public DateTime LastUpdateTime { get; set; }
    }
}
