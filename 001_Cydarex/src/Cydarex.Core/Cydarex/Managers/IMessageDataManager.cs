/*
 * Contract for two cached MessageData lists, all messages and offline-sent ones, with read and add
 * members for each, removal from the offline-sent list, purging, and page-visit tracking.
 */
using System.Collections.Generic;
using Cydarex.Models.ItemModels;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public interface IMessageDataManager
    {
        List<MessageData> GetMessageDataFromCache();
        List<MessageData> GetOfflineSentMessageDataFromCache();
        void AddMessageDataToCache(List<MessageData> messagesData);
        void AddOfflineSentMessageDataToCache(List<MessageData> messagesData);
        void RemoveOfflineSentMessageDataToCache(List<MessageData> messagesData);
        void PurgeUnnecessaryCacheData();
        Task TrackPageVisitEvent(string pageName);
    }
}
