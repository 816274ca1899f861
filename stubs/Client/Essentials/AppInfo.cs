// Stand-in for Xamarin.Essentials AppInfo and VersionTracking: the app's name and version are those of the
// program's entry assembly (version a.b.c.d: VersionString "a.b.c", BuildString "d").
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static AssemblyName EntryName => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();

        static Version Version => EntryName.Version ?? new Version(1, 0, 0, 0);

        public static string Name => EntryName.Name;

        public static string VersionString => $"{Version.Major}.{Version.Minor}.{Math.Max(Version.Build, 0)}";

        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;
    }
}
