/*
 * Same two members as AnnouncementType: Centre and Springboard.
 */
namespace Cydarex.Enums
{
    public enum NewsFeedType
    {
        Centre,
        Springboard
    }
}
