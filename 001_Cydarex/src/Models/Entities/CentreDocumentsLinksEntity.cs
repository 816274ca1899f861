/*
 * Wraps a DocumentsAndLinksStructureEntity under the JSON key getDocumentsAndLinksStructure for
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class CentreDocumentsLinksEntity
    {
        [JsonProperty("getDocumentsAndLinksStructure")]
        public DocumentsAndLinksStructureEntity CenterDocumentsAndLinksStructureData { get; set; }

    }
}
