/*
 * Top of a documents-and-links tree: a titled entry with an Id and Nodes, where each NodesData
 * holds ChildData children.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class CentreDocumentsLinksData
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Nodes")]
        public ObservableCollection<NodesData> Nodes { get; set; }
        
        [JsonProperty("Id")]
        public int Id { get; set; }

    }
}
