/*
 * Holds the identifier and display name of the default notification channel.
 */
namespace Cydarex.Constants
{
    public static class FirebaseConstants
    {
        public const string DefaultNotificationChannelId = "MIVITRO_defaultChannelId";
        public const string DefaultNotificationChannelName = "General";
    }
}
