/*
 * Shows a popup explaining the publication bonus for the theory that was active when it was built,
 * rendering the bonus formula and message as LaTeX. Theory state is read through _app.Sync. While
 * the popup is visible, it dismisses itself on the main thread if the active theory changes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using CSharpMath.Forms;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicationMultiplierPopup : PopupContentView
    {
        private App _app;
        private TheoriesBase _theories;
        /// <summary>
        /// Captured once in the constructor, then compared by reference against the current active
        /// theory.
        /// </summary>
        private Theory _theory;
        public PublicationMultiplierPopup(App app, TheoriesBase theories)
        {
            _app = app;
            _theories = theories;
            _theory = _app.Sync(() => _theories.ActiveTheory);
            InitializeComponent();
            Title = Localization.Get("PublicationPopupTitle");
            // With LatexSymbol "x" this yields \bar{x}, because doubled braces are literal braces
            // in an interpolated string.
            string symbol = $@"\bar{{{_theory.LatexSymbol}}}";
            Formula.LaTeX = _app.Sync(() => _theory.GetBonusFormula(symbol));
            MessagePost.LaTeX = Localization.Format(Localization.Get("PublicationPopupMultiplierPost"), $@"\({symbol}\)", $@"\({_theory.LatexSymbol}\)");
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            _theories.ActiveTheoryChanged += OnActiveTheoryChanged;
            // Checks right away, so a change made while the popup was hidden still closes it.
            OnActiveTheoryChanged();
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _theories.ActiveTheoryChanged -= OnActiveTheoryChanged;
        }
        private void OnActiveTheoryChanged()
        {
            Theory activeTheory = _app.Sync(() => _theories.ActiveTheory);
            // Changing the active theory closes the popup.
            MainThread.InvokeOrQueue(() =>
            {
                // The returned task is not awaited.
                if (activeTheory != _theory && Owner != null) Popup.PopAsync(Navigation, Owner).ConfigureAwait(false);
            });
        }        
        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
