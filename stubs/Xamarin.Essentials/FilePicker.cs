// Stand-in for Xamarin.Essentials FilePicker: the file the user picks is the one named by the
// PICKED_FILE environment variable; with none set, the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            var path = Environment.GetEnvironmentVariable("PICKED_FILE");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path)));
        }
    }
}
