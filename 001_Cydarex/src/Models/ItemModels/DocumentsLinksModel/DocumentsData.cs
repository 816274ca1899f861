/*
 * Describes one stored document: its S3Key, display name, description, creation time and file
 * name.
 */
using System;

namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class DocumentsData
    {
        public string S3Key { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime CreatedDate { get; set; }
        
        public string FileName { get; set; }

    }
}
