// Stand-in for Xamarin.Essentials.Browser: there is no browser here, so the address that the phone
// would open is printed.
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
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"Browser: {uri}");
            return Task.CompletedTask;
        }
    }
}
