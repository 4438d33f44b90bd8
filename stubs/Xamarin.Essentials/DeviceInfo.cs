// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay: the device is an Android phone
// with a fixed portrait screen of 1080 x 2340 pixels at density 2.75 (about 393 x 851 units).
namespace Xamarin.Essentials
{
    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }

    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum DisplayRotation
    {
        Unknown,
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Rotation = rotation;
        }

        /// <summary>
        /// Width and Height are in pixels; Density is pixels per device-independent unit.
        /// </summary>
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.75, DisplayRotation.Rotation0);
    }
}
