// Stand-in for MonkeyCache and MonkeyCache.LiteDB (Barrel, IBarrel), handing on to the real LiteDB: one
// database file per Barrel.ApplicationId under Xamarin.Essentials.FileSystem.AppDataDirectory (reopened when
// CYDAREX_APPDATA moves it), opened shared so another process can use it too. Each item is stored as
// Newtonsoft JSON text with its expiry; Get returns the item whether or not it has expired.
using System;
using System.IO;
using LiteDB;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);

        T Get<T>(string key);

        void Empty(params string[] key);

        void EmptyAll();
    }
}

namespace MonkeyCache.LiteDB
{
    public class Barrel : IBarrel
    {
        static readonly Barrel current = new Barrel();

        LiteDatabase database;
        string databaseKey;

        Barrel()
        {
        }

        public static string ApplicationId { get; set; }

        /// <summary>When set, the database file is encrypted with it (LiteDB password).</summary>
        public static string EncryptionKey { get; set; }

        public static IBarrel Current => current;

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            var item = new BsonDocument
            {
                ["_id"] = key,
                ["Contents"] = JsonConvert.SerializeObject(data),
                ["ExpirationDate"] = DateTime.UtcNow.Add(expireIn)
            };
            lock (this)
                Items().Upsert(item);
        }

        public T Get<T>(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            BsonDocument item;
            lock (this)
                item = Items().FindById(key);
            return item == null ? default : JsonConvert.DeserializeObject<T>(item["Contents"].AsString);
        }

        public void Empty(params string[] key)
        {
            lock (this)
            {
                var items = Items();
                foreach (var k in key)
                    items.Delete(k);
            }
        }

        public void EmptyAll()
        {
            lock (this)
                Items().DeleteAll();
        }

        /// <summary>The items of the current database, opening it (again) when its file or key changed.</summary>
        ILiteCollection<BsonDocument> Items()
        {
            if (string.IsNullOrWhiteSpace(ApplicationId))
                throw new InvalidOperationException("Barrel.ApplicationId must be set before Barrel.Current is used.");
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ApplicationId + ".barrel.db");
            var key = path + "|" + EncryptionKey;
            if (database == null || key != databaseKey)
            {
                database?.Dispose();
                database = new LiteDatabase(new ConnectionString
                {
                    Filename = path,
                    Password = string.IsNullOrEmpty(EncryptionKey) ? null : EncryptionKey,
                    Connection = ConnectionType.Shared
                });
                databaseKey = key;
            }
            return database.GetCollection<BsonDocument>("barrel");
        }
    }
}
