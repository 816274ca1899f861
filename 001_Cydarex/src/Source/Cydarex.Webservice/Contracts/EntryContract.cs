/*
 * One entry with title, value and info strings plus an integer type.
 */
namespace Cydarex.Webservice.Contracts
{
    public class EntryContract
    {
        public string Title { get; set; }
        public string Value { get; set; }
        public string Info { get; set; }
        public int Type { get; set; }
    }
}
