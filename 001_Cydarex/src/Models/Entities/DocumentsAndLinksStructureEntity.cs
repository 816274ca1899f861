/*
 * Carries the PK, SK and Structure strings bound to JSON keys of the same names; Structure holds
 * its content as one string, not as nested objects.
 */
using System.Diagnostics.Contracts;
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class DocumentsAndLinksStructureEntity
    {
        [JsonProperty("PK")]
        public string PK { get; set; }
        
        [JsonProperty("SK")]
        public string SK { get; set; }
        
        [JsonProperty("Structure")]
        public string Structure { get; set; }

    }
}
