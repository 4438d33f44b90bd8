// Stand-in for Xam.Plugin.LatestVersion: there is no app store here, so the running version is
// the latest one, and opening the store only prints that it would. Only a test's own call to
// CrossLatestVersion.NewerVersionForTest makes a newer version come out.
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
        static readonly NoStore _current = new NoStore();

        public static ILatestVersion Current => _current;

        /// <summary>
        /// Test hook: a newer version than the running one is out (or not, again).
        /// </summary>
        public static void NewerVersionForTest(bool isOut) => _current.IsNewerVersionOut = isOut;

        class NoStore : ILatestVersion
        {
            public bool IsNewerVersionOut;

            public Task<bool> IsUsingLatestVersion() => Task.FromResult(!IsNewerVersionOut);

            public Task OpenAppInStore()
            {
                Console.WriteLine("App store: would open this app's page");
                return Task.CompletedTask;
            }
        }
    }
}
