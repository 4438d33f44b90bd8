/*
 * Holds the text, visibility flag and two star-sized column widths of a currency bar as public
 * properties for a view to read. Every setter routes through the inherited SetField with a
 * reference to its backing field.
 */
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    internal class PrestigeCurrencyBarContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Labels start as empty strings rather than null, so a read before the first update gets
        /// empty text.
        /// </summary>
        private string _currencyPrestigeLabel = "";
        private string _currencySupremacyLabel = "";
        private string _currencyDPrestigeLabel = "";
        private string _currencyDSupremacyLabel = "";
        private bool _currencyGridVisible;
        /// <summary>
        /// Both widths start at one star, so two columns at 1* split the star space equally. Static
        /// fields are set before any instance exists, so these initializers see GridLength1.
        /// </summary>
        private GridLength _currencySupremacyWidth = GridLength1;
        private GridLength _currencyPrestigeWidth = GridLength1;

        public string CurrencyPrestigeLabel
        {
            get => _currencyPrestigeLabel;
            set => SetField(ref _currencyPrestigeLabel, value);
        }

        public string CurrencySupremacyLabel
        {
            get => _currencySupremacyLabel;
            set => SetField(ref _currencySupremacyLabel, value);
        }
        
        public string CurrencyDPrestigeLabel
        {
            get => _currencyDPrestigeLabel;
            set => SetField(ref _currencyDPrestigeLabel, value);
        }

        public string CurrencyDSupremacyLabel
        {
            get => _currencyDSupremacyLabel;
            set => SetField(ref _currencyDSupremacyLabel, value);
        }
        
        public bool CurrencyGridVisible
        {
            get => _currencyGridVisible;
            set => SetField(ref _currencyGridVisible, value);
        }

        public GridLength CurrencySupremacyWidth
        {
            get => _currencySupremacyWidth;
            set => SetField(ref _currencySupremacyWidth, value);
        }

        public GridLength CurrencyPrestigeWidth
        {
            get => _currencyPrestigeWidth;
            set => SetField(ref _currencyPrestigeWidth, value);
        }

        /// <summary>
        /// A 0* column gets no star space: beside a 1* column, the 1* column takes it all.
        /// </summary>
        public static GridLength GridLength0 = new GridLength(0, GridUnitType.Star);
        public static GridLength GridLength1 = new GridLength(1, GridUnitType.Star);
    }
}
