// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: nothing is
// sent anywhere; what the app reports is kept in public lists (AppCenter.StartedServices, Analytics.Events,
// Crashes.Errors) for tests to read. Nothing is printed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }

        public static List<Type> StartedServices { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            lock (StartedServices)
                foreach (var service in services)
                    if (!StartedServices.Contains(service))
                        StartedServices.Add(service);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static bool enabled = true;

        /// <summary>The events tracked while analytics was enabled, oldest first.</summary>
        public static List<(string Name, IDictionary<string, string> Properties)> Events { get; } = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!enabled)
                return;
            lock (Events)
                Events.Add((name, properties == null ? null : new Dictionary<string, string>(properties)));
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            Analytics.enabled = enabled;
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>The errors the app reported, oldest first.</summary>
        public static List<(Exception Exception, IDictionary<string, string> Properties)> Errors { get; } = new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Errors)
                Errors.Add((exception, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}
