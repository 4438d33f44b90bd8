/*
 * Holds a LaTeX string for data binding, nested inside BuyableList, and gives every BuyableList
 * one shared options object.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public partial class BuyableList : ContentView
    {
        /// <summary>
        /// latex data class
        /// </summary>
        public class LatexBindingContext : NotifyPropertyChangedBase
        {
            /// <summary>
            /// buyable title cost latex binding
            /// </summary>
            public string BuyableTitleCostLaTeX {
                get => _buyableTitleCostLaTeX;
                // Writes go through the base class's SetField rather than straight to the field.
                set => SetField(ref _buyableTitleCostLaTeX, value);
            }
            /// <summary>
            /// Starts non-null, so bindings read a string before the first set.
            /// </summary>
            private string _buyableTitleCostLaTeX = "";
        }

        /// <summary>
        /// Static, so all BuyableList instances share this single instance.
        /// </summary>
        private static readonly GlobalBuyableOptions _globalOptions = new GlobalBuyableOptions();
    }
}
