/*
 * Thin wrapper over the MonkeyCache LiteDB barrel, which is process-wide. The application ID and
 * encryption key set here affect every user of Barrel.Current, so they need to be set before the
 * barrel is first used.
 */
using Newtonsoft.Json;
using System;

namespace Cydarex.Services
{
    public class MonkeyCacheWrapper : IMonkeyCacheWrapper
    {
        private const string _appId = "Cydarex";

        public MonkeyCacheWrapper()
        {
            MonkeyCache.LiteDB.Barrel.ApplicationId = _appId;
        }

        public void SetApplicationId(string appId)
        {
            MonkeyCache.LiteDB.Barrel.ApplicationId = appId;
        }

        public void SetEncryptionKey(string encrKey)
        {
            MonkeyCache.LiteDB.Barrel.EncryptionKey = encrKey;
        }

        public void SaveToCache<T>(T data, string key)
        {
            // Each entry is stored with a five-second expiry.
            MonkeyCache.LiteDB.Barrel.Current.Add(
                key: key,
                data: data,
                expireIn: TimeSpan.FromSeconds(5));
        }

        public T GetFromCache<T>(string key)
        {
            return MonkeyCache.LiteDB.Barrel.Current.Get<T>(key);
        }

        /// <summary>
        /// Each key is emptied with a separate call.
        /// </summary>
        public void RemoveFromCache(string[] keys)
        {
            foreach (var key in keys)
            {
                MonkeyCache.LiteDB.Barrel.Current.Empty(key);
            }
        }

        public void RemoveAllFromCache()
        {
            MonkeyCache.LiteDB.Barrel.Current.EmptyAll();
        }
    }
}
