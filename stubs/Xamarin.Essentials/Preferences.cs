// Stand-in for Xamarin.Essentials Preferences (the platform's key-value store): each key is kept in
// a file of its own, in the folder named by the PREFERENCES_DIR environment variable.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string Folder =>
            Environment.GetEnvironmentVariable("PREFERENCES_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Xamarin.Essentials", "Preferences");

        public static string Get(string key, string defaultValue)
        {
            var path = Path.Combine(Folder, key);
            return File.Exists(path) ? File.ReadAllText(path) : defaultValue;
        }

        public static void Set(string key, string value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, key), value);
        }
    }
}
