// Stand-in for Xam.Plugin.DeviceInfo: the device is an Android phone, as in the
// Xamarin.Essentials stand-in, here running Android 11.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
        Version VersionNumber { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new AndroidPhone();

        class AndroidPhone : IDeviceInfo
        {
            public Platform Platform => Platform.Android;
            public Version VersionNumber { get; } = new Version(11, 0);
        }
    }
}
