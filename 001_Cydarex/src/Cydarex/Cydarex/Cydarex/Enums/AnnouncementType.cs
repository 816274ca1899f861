/*
 * Distinguishes centre announcements from Springboard announcements.
 */
namespace Cydarex.Enums
{
    public enum AnnouncementType
    {
        Centre,
        Springboard
    }
}
