// Stand-in for Xamarin.Essentials Browser: there is no browser here, so it reports the address it
// would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Browser: open " + uri);
            return Task.CompletedTask;
        }
    }
}
