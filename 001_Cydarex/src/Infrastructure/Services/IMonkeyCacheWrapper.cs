namespace Cydarex.Services
{
    /// <summary>
    /// For caching strongly typed objects.
    /// For caching google api objects use signature in ISecuredCache interface
    /// </summary>
    public interface IMonkeyCacheWrapper
    {
        T GetFromCache<T>(string key);

        void SaveToCache<T>(T data, string key);

        void SetApplicationId(string appId);

        void SetEncryptionKey(string encrKey);

        /// <summary>
        /// params allows several keys to be removed in one call, e.g. RemoveFromCache(a, b).
        /// </summary>
        void RemoveFromCache(params string[] key);

        void RemoveAllFromCache();
    }
}
