// Stand-in for Xam.Plugin.LatestVersion: there is no app store here, so the running version is
// the latest one, and opening the store only prints that it would.
using System;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new NoStore();

        class NoStore : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

            public Task OpenAppInStore()
            {
                Console.WriteLine("App store: would open this app's page");
                return Task.CompletedTask;
            }
        }
    }
}
