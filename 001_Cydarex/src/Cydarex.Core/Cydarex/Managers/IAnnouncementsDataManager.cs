/*
 * Contract for cached announcements, kept apart by AnnouncementType: downloading a centre's items
 * from a page token into cache, reading items and the latest token back, and clearing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Enums;
using Cydarex.Models.Entities;

namespace Cydarex.Managers
{
    public interface IAnnouncementsDataManager
    {
        IEnumerable<AnnouncementDataEntity> GetAnnouncementDataFromCache(AnnouncementType newsType);

        Task DownloadAnnouncementsDataToCache(AnnouncementType newsType, string centreGuid, string nextToken);

        string GetLatestNextTokenFromCache(AnnouncementType newsType);

        void ClearAnnouncementDataCache();
    }
}
