// Stand-in for Xamarin.Essentials FileSystem: the app's data folder is APP_DATA_DIR, by default a
// folder of this user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("APP_DATA_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Xamarin.Essentials", "AppData");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
