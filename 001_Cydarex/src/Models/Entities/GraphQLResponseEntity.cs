/*
 * Reads the JSON key Data as an untyped object without checking its shape.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class GraphQLResponseEntity
    {
        [JsonProperty("Data")]
        public object Data { get; set; }
    }
}
