// Stand-in for Xamarin.Essentials.MainThread: the main thread is the dispatcher thread of the
// Xamarin.Forms platform in use (stubs/Device here), asked through Device.IsInvokeRequired.
namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;
    }
}
