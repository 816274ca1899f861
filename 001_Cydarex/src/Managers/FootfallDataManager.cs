/*
 * Downloads a retailer's footfall summary through the GraphQL manager, packs it into one entity
 * and saves it under the "footfall" cache key. The cache read returns whatever was last saved
 * under that same key.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Models.Entities;
using Cydarex.Services;
using Cydarex.Utitlities;

namespace Cydarex.Managers
{
    public class FootfallDataManager : IFootfallDataManager
    {
        private readonly IMonkeyCacheWrapper _monkeyCache;
        private readonly IGraphQLManager _graphQLManager;

        public FootfallDataManager(IMonkeyCacheWrapper monkeyCache, IGraphQLManager graphQLManager)
        {
            _monkeyCache = monkeyCache;
            _graphQLManager = graphQLManager;
        }

        public FootfallDataEntity GetFootfallDataFromCache()
        {
            return _monkeyCache.GetFromCache<FootfallDataEntity>("footfall");
        }

        public async Task DownloadFootfallDataToCache(string retailerGuid)
        {
            var responseData = await _graphQLManager.QueryFootfallSummaryData(retailerGuid);
            // A null or empty response skips the save, so any entry already cached stays as it
            // was.
            if (responseData != null && responseData.Any())
            {
                // The update time and the footfall count come from the first item only, and the
                // count is stored in its comma-formatted form.
                var footfallData = new FootfallDataEntity
                {
                    FootfallDataItems = responseData.ToList(),
                    LastUpdateTime = responseData.FirstOrDefault().LastUpdated,
                    FootfallCount = HelperMethodsUtil.CommaFormatNumber(responseData.FirstOrDefault().FootfallCount)
                };
                _monkeyCache.SaveToCache(footfallData, "footfall");
            }
        }
    }
}
