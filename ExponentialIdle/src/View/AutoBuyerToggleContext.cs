/*
 * A bindable on/off state whose setter goes through SetField for change notification.
 */
namespace ExponentialIdle.View
{
    internal class AutoBuyerToggleContext : NotifyPropertyChangedBase
    {
        private bool _isToggled;

        public bool IsToggled
        {
            get => _isToggled;
            set => SetField(ref _isToggled, value);
        }
    }
}
