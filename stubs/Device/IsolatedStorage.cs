// Stand-in for the app's private storage on the phone, where Xamarin.Forms keeps its cache of the
// images it downloads (UriImageSource): a folder in the machine's temporary folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace HeadlessDevice
{
    class IsolatedStorage : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "HeadlessDevice");

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
