/*
 * Holds the two flags of one auto-buyer and raises change notifications through SetField. Only a
 * full reset touches them, and it puts the buyer back to disabled but active.
 */
using Xamarin.Forms;
namespace ExponentialIdle
{
    public class AutoBuyer : NotifyPropertyChangedBase
    {
        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetField(ref _isEnabled, value);
        }

        private bool _isActive = true;

        public bool IsActive
        {
            get => _isActive;
            set => SetField(ref _isActive, value);
        }
        
        public void Reset(ResetType resetType)
        {
            if (resetType != ResetType.FullReset)
                return;

            IsEnabled = false;
            IsActive = true;
        }
    }
}
