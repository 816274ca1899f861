/*
 * Contract for saving and reading a cached list of chat item models, plus purging.
 */
using System.Collections.Generic;
using Cydarex.Models.ItemModels;

namespace Cydarex.Managers
{
    public interface IChatDataManager
    {
        void SaveChatItemModelsToCache(List<ChatItemModel> chatItemModels);
        List<ChatItemModel> GetChatItemModelsFromCache();
        void PurgeUnnecessaryCacheData();
    }
}
