// Stand-in for Xamarin.Essentials FileSystem: the app's private folders. Android's files/ and cache/ live
// under one base folder, the setting CYDAREX_APPDATA (read each time a folder is asked for, so tests can
// move it), by default "Cydarex" under the user's local application data. Folders are made on demand.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");

        public static string CacheDirectory => Folder("cache");

        /// <summary>The base folder: CYDAREX_APPDATA, or LocalApplicationData/Cydarex.</summary>
        public static string BaseDirectory
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("CYDAREX_APPDATA");
                return Path.GetFullPath(string.IsNullOrWhiteSpace(setting)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Cydarex")
                    : setting);
            }
        }

        static string Folder(string name)
        {
            var path = Path.Combine(BaseDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
