/*
 * Holds four display strings, a tau value and three currency labels, each kept in a private field
 * and written only through the base class's SetField helper.
 */
#region


#endregion

namespace ExponentialIdle.View
{
    internal class TheoryCurrencyBarContext : NotifyPropertyChangedBase
    {
        public string TauValue
        {
            get => _tauValue;
            // Writes go through SetField, the same setter path the three label properties use.
            set => SetField(ref _tauValue, value);
        }


        public string CurrencyTheoryLabel1
        {
            get => _currencyTheoryLabel1;
            set => SetField(ref _currencyTheoryLabel1, value);
        }

        public string CurrencyTheoryLabel2
        {
            get => _currencyTheoryLabel2;
            set => SetField(ref _currencyTheoryLabel2, value);
        }

        public string CurrencyTheoryLabel3
        {
            get => _currencyTheoryLabel3;
            set => SetField(ref _currencyTheoryLabel3, value);
        }

        /// <summary>
        /// Each field starts as an empty string, so every getter returns non-null text before its
        /// setter first runs.
        /// </summary>
        private string _tauValue = "";
        private string _currencyTheoryLabel1 = "";
        private string _currencyTheoryLabel2 = "";
        private string _currencyTheoryLabel3 = "";
    }
}
