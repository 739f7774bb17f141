// Stand-in for Xamarin.Essentials (not served here): DeviceInfo of this machine, which plays an Android phone.
using System;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;

        public static string Model => RuntimeInformation.OSDescription;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DeviceType DeviceType => DeviceType.Physical;
    }
}
