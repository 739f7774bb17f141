// Stand-in for Xamarin.Essentials (not served here): the phone's key/value stores, kept as JSON files in the data folder (setting WELRATIX_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal static class DataFiles
    {
        private static readonly object fileLock = new object();

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("WELRATIX_DATA");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelraTix") : folder;
            }
        }

        public static string Get(string file, string key)
        {
            lock (fileLock)
            {
                return Load(file).TryGetValue(key, out var value) ? value : null;
            }
        }

        public static void Change(string file, Action<Dictionary<string, string>> change)
        {
            lock (fileLock)
            {
                var values = Load(file);
                change(values);
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, file), JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, string> Load(string file)
        {
            var path = Path.Combine(Folder, file);
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }
    }
}
