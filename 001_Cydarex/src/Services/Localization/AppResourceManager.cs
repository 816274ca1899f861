using System;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Cydarex.Services
{
    /// <summary>
    /// Looks up the app's localized texts (AppResources.resx beside this file) by the keys of Constants.LanguageConstants.
    /// </summary>
    public static class AppResourceManager
    {
        private const string ResourceFileName = "AppResources";

        private static readonly Lazy<ResourceManager> _resourceManager = new Lazy<ResourceManager>(CreateResourceManager);

        /// <summary>
        /// The text of the key in the UI culture (the neutral text when there is no translation); the key itself when it is unknown.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            var text = _resourceManager.Value?.GetString(key, CultureInfo.CurrentUICulture);
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private static ResourceManager CreateResourceManager()
        {
            // The manifest name depends on how the project embeds the file: find it by its file name.
            var assembly = typeof(AppResourceManager).Assembly;
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == ResourceFileName + ".resources" || n.EndsWith("." + ResourceFileName + ".resources", StringComparison.Ordinal));

            return resourceName == null
                ? null
                : new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
        }
    }
}
