// Stand-in for Xamarin.Essentials (not served here): SecureStorage, kept in securestorage.json in the data folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(DataFiles.Get(FileName, key));
        }

        public static Task SetAsync(string key, string value)
        {
            DataFiles.Change(FileName, values => values[key] = value);
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            DataFiles.Change(FileName, values => values.Clear());
        }
    }
}
