// Stand-in for Xamarin.Essentials (not served here): Preferences, kept in preferences.json in the data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string FileName = "preferences.json";

        public static bool Get(string key, bool defaultValue)
        {
            var value = DataFiles.Get(FileName, key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public static void Set(string key, bool value)
        {
            DataFiles.Change(FileName, values => values[key] = value.ToString());
        }
    }
}
