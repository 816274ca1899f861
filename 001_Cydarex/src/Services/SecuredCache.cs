/*
 * Keeps values in Xamarin.Essentials secure storage as Json.NET strings under string keys. Get
 * returns default(T) when a key is absent or holds only whitespace, and Save serializes any object
 * before storing it.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Cydarex.Services
{
    public class SecuredCache : ISecuredCache
    {
        public async Task<T> Get<T>(string key)
        {
            var json = await SecureStorage.GetAsync(key);

            if (string.IsNullOrWhiteSpace(json))
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        public async Task Save(string key, object value)
        {
            var json = JsonConvert.SerializeObject(value);
            await SecureStorage.SetAsync(key, json);
        }

        public void Remove(string key)
        {
            SecureStorage.Remove(key);
        }

        public void RemoveAll()
        {
            SecureStorage.RemoveAll();
        }
    }
}
