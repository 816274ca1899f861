/*
 * Holds a Key, Title and Description string for one consent document.
 */
namespace Cydarex.Models.Entities
{
    public class DocumentForConsentEntity
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
