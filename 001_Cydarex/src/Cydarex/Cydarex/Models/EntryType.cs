namespace Cydarex.Models
{
    /// <summary>
    /// Entry types (EntryEntity.Type) that the entry forms treat specially: the Closed flag and the comment giving the reason.
    /// Same ids as <see cref="Cydarex.Enums.EntryTypes"/>.
    /// </summary>
    public enum EntryType
    {
        REASON = 5,
        STATUS = 6
    }
}
