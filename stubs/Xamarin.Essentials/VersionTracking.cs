// Stand-in for Xamarin.Essentials (not served here): VersionTracking, from the app's assembly version.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion => AppVersion.ToString(2);

        public static string CurrentBuild => AppVersion.Build.ToString();

        private static Version AppVersion => (Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()).GetName().Version;
    }
}
