// Stand-in for Xamarin.Essentials.Clipboard: the phone's clipboard, kept in memory.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static string _text;

        public static Task<string> GetTextAsync() => Task.FromResult(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }
    }
}
