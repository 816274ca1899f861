/*
 * Describes one link: its URL, name, description and creation time.
 */
using System;

namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class LinksData
    {
        public string Url { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime CreatedDate { get; set; }

    }
}
