/*
 * Holds one news feed post: its centre id, text, image URL and post date.
 */
using System;

namespace Cydarex.Models.Entities
{
    public class NewsFeedDataItemEntity
    {
        public string CentreGuid { get; set; }
        public string PostText { get; set; }
        public string ImageUrl { get; set; }
        public DateTime PostDate { get; set; }
    }
}
