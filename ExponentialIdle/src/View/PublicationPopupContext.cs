/*
 * Holds the values a publication popup displays; each setter routes through the inherited
 * SetField, and nothing is computed here, so callers supply already formatted text.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    internal class PublicationPopupContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Text fields start empty, not null, so bound labels show nothing until set.
        /// </summary>
        private string _potentialBonus = "";
        public string PotentialBonus {
            get => _potentialBonus;
            set => SetField(ref _potentialBonus, value);
        }

        private string _currentBonus = "";
        public string CurrentBonus {
            get => _currentBonus;
            set => SetField(ref _currentBonus, value);
        }

        /// <summary>
        /// Starts at 1, fully opaque, until a caller dims it.
        /// </summary>
        private double _publishOpacity = 1;
        public double PublishOpacity {
            get => _publishOpacity;
            set => SetField(ref _publishOpacity, value);
        }

        private string _nextMilestone = "";
        public string NextMilestone
        {
            get => _nextMilestone;
            set => SetField(ref _nextMilestone, value);
        }

        private string _upgradesLeft = "";
        public string UpgradesLeft
        {
            get => _upgradesLeft;
            set => SetField(ref _upgradesLeft, value);
        }
    }
}
