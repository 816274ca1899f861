/*
 * Saves and loads the chat item list under the single cache key "chat", and trims the stored list
 * so it keeps only the 20 items with the latest timestamps.
 */
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using System.Collections.Generic;
using System.Linq;

namespace Cydarex.Managers
{
    public class ChatDataManager : IChatDataManager
    {
        private readonly IMonkeyCacheWrapper _monkeyCache;

        public ChatDataManager(IMonkeyCacheWrapper monkeyCache)
        {
            _monkeyCache = monkeyCache;
        }

        public List<ChatItemModel> GetChatItemModelsFromCache()
        {
            return _monkeyCache.GetFromCache<List<ChatItemModel>>("chat");
        }

        public void SaveChatItemModelsToCache(List<ChatItemModel> chatItemModels)
        {
            _monkeyCache.SaveToCache(chatItemModels, "chat");
        }

        public void PurgeUnnecessaryCacheData()
        {
            var chatItemModels = GetChatItemModelsFromCache();
            // A missing or empty cache returns early, and nothing is written.
            if (chatItemModels == null || !chatItemModels.Any()) return;

            // Example: with 25 items, the 20 with the latest Timestamp are kept and re-sorted
            // oldest first, and the other 5 are purged. With 20 or fewer items, nothing is purged
            // and the cache is not rewritten.
            var itemsToKeep = chatItemModels.OrderByDescending(o => o.Timestamp).Take(20).OrderBy(o => o.Timestamp);
            var itemsToPurge = chatItemModels.Except(itemsToKeep);

            if (itemsToPurge != null && itemsToPurge.Any())
            {
                SaveChatItemModelsToCache(itemsToKeep.ToList());
            }
        }
    }
}
