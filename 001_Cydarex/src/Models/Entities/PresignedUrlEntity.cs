/*
 * Reads the JSON key getPresignedUrl straight into a string.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class PresignedUrlEntity
    {
        [JsonProperty("getPresignedUrl")]
        public string PresignedUrl { get; set; }
    }
}
