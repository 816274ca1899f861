/*
 * Fixed string keys for storing and looking up tokens, device registration values, news, footfall,
 * chat and message data.
 */
namespace Cydarex.Constants
{
    public static class CacheKeys
    {
        public const string IdToken = "id_token";
        public const string AccessToken = "access_token";
        public const string RefreshToken = "refresh_token";
        public const string DeviceEndpointArn = "device_endpoint_arn";
        public const string DeviceSubscriptionArn = "device_subscription_arn";
        public const string DeviceToken = "device_token";
        /// <summary>
        /// A format string rather than a plain key: formatting it with a day value of 3 gives
        /// sale_entry_day_3, so each day gets its own key.
        /// </summary>
        public const string DailySaleEntryDayFormat = "sale_entry_day_{0}";
        public const string CentreNews = "news_centre";
        public const string SpringboardNews = "news_sb";
        public const string FootfallData = "footfall";
        public const string ChatsData = "chat";
        public const string MessagesData = "message";
        public const string OfflineMessagesData = "offline_message";
    }
}
