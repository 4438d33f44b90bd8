/*
 * Supplies the display strings for a splash screen through a binding context class, along with a
 * static graph colour on the SplashScreen page. Each string property reads its own backing field
 * and sends every write through the base class's SetField, so all updates take one shared path.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;

namespace ExponentialIdle.View
{
    public partial class SplashScreen : ContentPage
    {
        /// <summary>
        /// Static, so one colour is shared by every SplashScreen instance; it stays DarkGray until
        /// some code assigns it.
        /// </summary>
        public static SKColor GraphColor { get; set; } = SKColors.DarkGray;
    }

    internal class SplashScreenContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The backing fields start empty, so each getter returns an empty string rather than null
        /// until a value is assigned.
        /// </summary>
        string _functionValue = "";
        string _starAmount = "";
        string _prestigeCount = "";
        string _supremacyCount = "";
        string _theorySymbol = "";
        string _theoryTau = "";
        string _ctSymbol = "";
        string _ctTau = "";

        public string FunctionValue
        {
            get => _functionValue; set => SetField(ref _functionValue, value);
        }

        public string StarAmount
        {
            get => _starAmount; set => SetField(ref _starAmount, value);
        }

        public string PrestigeCount
        {
            get => _prestigeCount; set => SetField(ref _prestigeCount, value);
        }

        public string SupremacyCount
        {
            get => _supremacyCount; set => SetField(ref _supremacyCount, value);
        }

        public string TheorySymbol
        {
            get => _theorySymbol; set => SetField(ref _theorySymbol, value);
        }

        public string TheoryTau
        {
            get => _theoryTau; set => SetField(ref _theoryTau, value);
        }

        public string CTSymbol
        {
            get => _ctSymbol; set => SetField(ref _ctSymbol, value);
        }

        public string CTTau
        {
            get => _ctTau; set => SetField(ref _ctTau, value);
        }
    }
}
