// Stand-in for Xamarin.Essentials (not served here): Clipboard, the console phone's clipboard.
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(ConsolePhone.ClipboardText);
        }

        public static Task SetTextAsync(string text)
        {
            ConsolePhone.ClipboardText = text;
            return Task.CompletedTask;
        }
    }
}
