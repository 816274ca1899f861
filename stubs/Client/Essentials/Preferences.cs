// Stand-in for Xamarin.Essentials Preferences and SecureStorage: key-value stores kept as JSON files under
// FileSystem.AppDataDirectory (preferences.json, securestorage.json), so they survive a restart and follow
// CYDAREX_APPDATA. SecureStorage here does NOT encrypt: it is a plain file of its own, apart from Preferences
// (Preferences.Clear leaves it alone, as on the phone).
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        public static bool ContainsKey(string key) => store.Read(key) != null;

        public static string Get(string key, string defaultValue) =>
            store.Read(key) is JValue { Type: JTokenType.String } value ? (string)value : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            store.Read(key) is JValue { Type: JTokenType.Boolean } value ? (bool)value : defaultValue;

        public static void Set(string key, string value)
        {
            // As on the phone, setting null removes the key.
            if (value == null)
                Remove(key);
            else
                store.Write(key, new JValue(value));
        }

        public static void Set(string key, bool value) => store.Write(key, new JValue(value));

        public static void Remove(string key) => store.Write(key, null);

        public static void Clear() => store.Clear();
    }

    public static class SecureStorage
    {
        static readonly JsonFileStore store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult((string)store.Read(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new System.ArgumentNullException(nameof(value));
            store.Write(key, new JValue(value));
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => store.Write(key, null);

        public static void RemoveAll() => store.Clear();
    }

    /// <summary>One JSON object in a file under AppDataDirectory, read and written whole on each call.</summary>
    sealed class JsonFileStore
    {
        readonly string fileName;

        public JsonFileStore(string fileName) => this.fileName = fileName;

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        JObject Load(string path) => File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();

        public JToken Read(string key)
        {
            if (key == null)
                throw new System.ArgumentNullException(nameof(key));
            lock (this)
                return Load(FilePath)[key];
        }

        /// <summary>Sets the key (null removes it); says whether the key was there before.</summary>
        public bool Write(string key, JToken value)
        {
            if (key == null)
                throw new System.ArgumentNullException(nameof(key));
            lock (this)
            {
                var path = FilePath;
                var values = Load(path);
                var existed = values.Remove(key);
                if (value != null)
                    values[key] = value;
                Save(path, values);
                return existed;
            }
        }

        public void Clear()
        {
            lock (this)
                Save(FilePath, new JObject());
        }

        static void Save(string path, JObject values)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, values.ToString(Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
