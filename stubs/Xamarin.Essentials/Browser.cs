// Stand-in for Xamarin.Essentials (not served here): Browser, printing the address the phone would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("OPEN " + uri);
            return Task.CompletedTask;
        }
    }
}
