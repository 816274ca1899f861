/*
 * Fetches news-feed pages through the GraphQL manager and turns each response into one
 * AnnouncementDataEntity. Entities are cached under one of two keys, chosen by whether the
 * announcement type is Centre. A first page (null or empty next token) replaces the cached list,
 * and later pages are appended, so the cache holds one entity per downloaded page. The token for
 * the next page is read back from the most recently stamped entity. Clearing removes both keys
 * together.
 */
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Models.Entities;
using Cydarex.Services;
using Cydarex.Webservice.Contracts.GraphQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public class AnnouncementsDataManager : IAnnouncementsDataManager
    {
        /// <summary>
        /// Only AnnouncementType.Centre maps to this key; every other announcement type shares
        /// NewsSBCacheKey.
        /// </summary>
        private const string NewsCentreCacheKey = "news_centre";
        private const string NewsSBCacheKey = "news_sb";

        private readonly IGraphQLManager _graphQLManager;
        private readonly IMonkeyCacheWrapper _monkeyCache;

        public AnnouncementsDataManager(IGraphQLManager graphQLManager, IMonkeyCacheWrapper monkeyCache)
        {
            _graphQLManager = graphQLManager;
            _monkeyCache = monkeyCache;
        }

        public void ClearAnnouncementDataCache()
        {
            // Both keys go in one call, so the Centre feed and the other feed are always cleared
            // together.
            _monkeyCache.RemoveFromCache(new[] { NewsCentreCacheKey, NewsSBCacheKey });
        }

        public async Task DownloadAnnouncementsDataToCache(AnnouncementType announcementType, string centreGuid, string nextToken)
        {
            // A null response or a null NewsFeedData gives a null entity, and the method returns
            // without touching what is already cached.
            var responseData = await _graphQLManager.QueryNewsFeedData(centreGuid, nextToken);
            var newsFeedData = ConvertNewsFeedDataResponseToEntity(responseData?.NewsFeedData);
            if (newsFeedData == null)
                return;
            // A null or empty token marks a first page, so the cache is replaced. With nextToken
            // "" the cache becomes [page]; with a non-empty token it becomes [earlier pages...,
            // page].
            var replace = string.IsNullOrEmpty(nextToken);
            SaveDataToCache(announcementType, newsFeedData, replace);
        }

        public IEnumerable<AnnouncementDataEntity> GetAnnouncementDataFromCache(AnnouncementType announcementType)
        {
            var newsKey = announcementType == AnnouncementType.Centre ? NewsCentreCacheKey : NewsSBCacheKey;
            var newsData = _monkeyCache.GetFromCache<IEnumerable<AnnouncementDataEntity>>(newsKey);
            return newsData;
        }

        public string GetLatestNextTokenFromCache(AnnouncementType newsType)
        {
            var newsKey = newsType == AnnouncementType.Centre ? NewsCentreCacheKey : NewsSBCacheKey;
            var newsData = _monkeyCache.GetFromCache<IEnumerable<AnnouncementDataEntity>>(newsKey);
            // Takes the entity with the greatest LastUpdateTime, which is stamped at conversion,
            // so pages stored at 10:00 and 10:05 yield the 10:05 page's token. When nothing is
            // cached it returns an empty string, which passed back as nextToken makes the next
            // download replace the cache.
            return newsData != null && newsData.Any() ? newsData.OrderByDescending(o => o.LastUpdateTime).First().NextToken : string.Empty;
        }

        private void SaveDataToCache(AnnouncementType newsType, AnnouncementDataEntity newData, bool replaceAll)
        {
            var newsKey = newsType == AnnouncementType.Centre ? NewsCentreCacheKey : NewsSBCacheKey;
            if (replaceAll)
            {
                _monkeyCache.SaveToCache(new[] { newData }, newsKey);
            }
            else
            {
                var cachedItems = GetAnnouncementDataFromCache(newsType);
                // With nothing cached yet, the page is stored alone, exactly as in the replace
                // case.
                if (cachedItems.IsEmpty())
                {
                    _monkeyCache.SaveToCache(new[] { newData }, newsKey);
                }
                else
                {
                    // Copies the cached entities into a new list with the new page last, then
                    // writes the whole list back under the same key.
                    var appendedItems = new List<AnnouncementDataEntity>(cachedItems) { newData };
                    _monkeyCache.SaveToCache(appendedItems, newsKey);
                }
            }
        }

        private AnnouncementDataEntity ConvertNewsFeedDataResponseToEntity(NewsFeedContractData contractData)
        {
            if (contractData == null)
                return null;

            // LastUpdateTime takes the local time of conversion; GetLatestNextTokenFromCache
            // orders by it.
            var newsFeedData = new AnnouncementDataEntity
            {
                NextToken = contractData.NextToken,
                LastUpdateTime = DateTime.Now
            };

            // When Items is null, AnnouncementItems keeps whatever default the entity gives it.
            if (contractData?.Items != null)
            {
                newsFeedData.AnnouncementItems = contractData.Items.Select(d => ConvertToNewsFeedDataItem(d)).ToList();
            }

            return newsFeedData;
        }

        /// <summary>
        /// Convert.ToDateTime turns CreatedDateTime into PostDate. A null value gives
        /// DateTime.MinValue, and a value that cannot be converted throws, which fails the whole
        /// page conversion.
        /// </summary>
        private AnnouncementDataItemEntity ConvertToNewsFeedDataItem(NewsFeedContractDataItem contractDataItem)
        {
            return new AnnouncementDataItemEntity
            {
                CentreGuid = contractDataItem.CentreGuid,
                ImageUrl = contractDataItem.ImageUrl,
                PostText = contractDataItem.PostText,
                PostDate = Convert.ToDateTime(contractDataItem.CreatedDateTime)
            };
        }
    }
}
