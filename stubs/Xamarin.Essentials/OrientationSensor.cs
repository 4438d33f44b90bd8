// Stand-in for Xamarin.Essentials.OrientationSensor: this device has no orientation sensor, so
// starting or stopping it throws FeatureNotSupportedException, as on a phone without one.
using System;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default,
        UI,
        Game,
        Fastest
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class OrientationSensorChangedEventArgs : EventArgs
    {
    }

    public static class OrientationSensor
    {
        public static event EventHandler<OrientationSensorChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => false;

        public static void Start(SensorSpeed sensorSpeed) => throw NotSupported();

        public static void Stop() => throw NotSupported();

        static FeatureNotSupportedException NotSupported() =>
            new FeatureNotSupportedException("This device has no orientation sensor.");
    }
}
