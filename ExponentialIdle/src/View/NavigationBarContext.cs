/*
 * Holds the navigation bar's display values as bindable properties, each of whose setters passes
 * its backing field and new value to the inherited SetField. It also nests a panel-kind enum in
 * the partial NavigationBar view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public partial class NavigationBar : ContentView
    {
        /// <summary>
        /// Members take implicit values in order (Function = 0, Students = 1, Theory = 2), so
        /// reordering them changes their numeric values.
        /// </summary>
        public enum PanelTypes
        {
            Function,
            Students,
            Theory,
        }
    }

    /// <summary>
    /// A notify property changed base class for use with navigation bar, so we don't have to ship the entire game state through bindings
    /// </summary>
    internal class NavigationBarContext : NotifyPropertyChangedBase
    {

        private bool _isStudentVisible;
        public bool IsStudentVisible
        {
            get => _isStudentVisible;
            set => SetField(ref _isStudentVisible, value);
        }

        private bool _isNewPanelAvailable;
        public bool IsNewPanelAvailable
        {
            get => _isNewPanelAvailable;
            set => SetField(ref _isNewPanelAvailable, value);
        }

        /// <summary>
        /// Starts at 0.5, half opacity, until a value is assigned.
        /// </summary>
        private double _prestigeOpacity = 0.5;
        public double PrestigeOpacity
        {
            get => _prestigeOpacity;
            set => SetField(ref _prestigeOpacity, value);
        }

        private bool _isStarBonusAffordable;
        public bool IsStarBonusAffordable
        {
            get => _isStarBonusAffordable;
            set => SetField(ref _isStarBonusAffordable, value);
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so a binding reads a string before the
        /// first assignment.
        /// </summary>
        private string _starAmount = "";
        public string StarAmount
        {
            get => _starAmount;
            set => SetField(ref _starAmount, value);
        }

        private bool _isStarAmountVisible;
        public bool IsStarAmountVisible
        {
            get => _isStarAmountVisible;
            set => SetField(ref _isStarAmountVisible, value);
        }

        /// <summary>
        /// Stored as a short and starts at 10.
        /// </summary>
        private short _starFontSize = 10;
        public short StarFontSize
        {
            get => _starFontSize;
            set => SetField(ref _starFontSize, value);
        }

        /// <summary>
        /// Shares the 0.5 starting opacity used for PrestigeOpacity.
        /// </summary>
        private double _rewardsOpacity = 0.5;
        public double RewardsOpacity
        {
            get => _rewardsOpacity;
            set => SetField(ref _rewardsOpacity, value);
        }

    }
}
