// Stand-in for Xamarin.Essentials (not served here): Share, printing the file the phone would share.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("SHARE " + request.File.FullPath + " (" + request.Title + ")");
            return Task.CompletedTask;
        }
    }
}
