using System.Threading.Tasks;

namespace Cydarex.Services
{
    /// <summary>
    /// For caching google api objects
    /// </summary>
    public interface ISecuredCache
    {
        /// <summary>
        /// Get and Save are async, but Remove and RemoveAll are synchronous.
        /// </summary>
        Task<T> Get<T>(string key);

        Task Save(string key, object value);

        void Remove(string key);

        void RemoveAll();
    }
}
