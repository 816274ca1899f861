/*
 * Downloads a retailer's footfall data into cache; reads it back synchronously.
 */
using Cydarex.Models.Entities;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public interface IFootfallDataManager
    {
        FootfallDataEntity GetFootfallDataFromCache();

        Task DownloadFootfallDataToCache(string retailerGuid);
    }
}
