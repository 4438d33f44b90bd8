/*
 * Shows the star bonus popup and keeps its star count current. On appearing it fills the bonus
 * list and subscribes to tick completion, so each tick refreshes the usable-star label. While
 * there are no supremacies and b is below one, the list is swapped for explanatory text. A touch
 * toggles refund mode, which is passed to the list. Respec opens a confirmation whose buttons run
 * respecs through Sync. The tick handler added in OnAppearing is removed in OnDisappearing, so the
 * two must stay paired.
 */
using CSharpMath.Forms;
using CSharpMath.Rendering.FrontEnd;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StarBonusesPopup : PopupContentView
    {
        private readonly App _app;
        /// <summary>
        /// Display cutoff: counts below 1e8 show as whole-number digits, while larger counts use
        /// BigNumber's own ToString(0) formatting.
        /// </summary>
        private BigNumber _maxStarsDisplay = BigNumber.From(1e8);
        private bool _isRefundMode;

        public StarBonusesPopup(App app)
        {
            _app = app;
            InitializeComponent();
            Title = Localization.Get("StarPopupTitle");
            IsPeekable = true;
            EnableText.Text = Localization.Format(Localization.Get("StarPopupAtLeast"), "b");
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            StarBonusList.Init(_app, _app.StarBonuses.StarBonusList, Localization.Get("StarPopupEffect"), false, BuyableTypes.StarBonus, _app.BuyAmounts.StarBonuses);
            StarBonusList.OffsetTitleY(-1.5);
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            // This check runs through SynchronizeWithGameThread, so it reads a consistent game
            // state. It only ever hides the list here and never reshows it.
            _app.TimeUpdater.SynchronizeWithGameThread(
                () =>
                {
                    UpdateStarCountLabel();
                    if (_app.Statistics.SupremacyCount == 0 && _app.Function.B < BigNumber.One)
                    {
                        StarBonusListLayout.IsVisible = false;
                        EnableText.IsVisible = true;
                    }
                });
            UpdateRefundButton();
        }

        public override void OnDisappearing()
        {
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            StarBonusList.Deinit();
            base.OnDisappearing();
        }

        public void OnTickCompleted()
        {
            UpdateStarCountLabel();
        }

        private void OnRefundTouched(object sender, TouchActionEventArgs e)
        {
            // Only Pressed toggles the mode, so one tap flips it once.
            if (e.Type == TouchActionType.Pressed)
            {
                AppServices.Instance.Sound.PlayClick();
                _isRefundMode = !_isRefundMode;
                UpdateRefundButton();
            }
        }

        private void UpdateRefundButton()
        {
            StarBonusList.SetShowRefund(_isRefundMode);
            RefundButton.Opacity = _isRefundMode ? 1 : 0.4;
        }

        public async void OnRespecClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            var nl = Environment.NewLine;
            // The invested amount is read under Sync so the button label matches the state the
            // respec will use.
            var investedStars = _app.Sync(() => _app.StarBonuses.GetInvestedStarsOfPermanentVariables());
            var popup = GenericPopup.CreateConfirmation(_app);
            popup.Title = Localization.Get("StarPopupTitle");
            popup.Message1 = Localization.Get("StarPopupRespecConfirmMsg");
            popup.Button3Label = Localization.Get("StarPopupRespecButton3") + nl + "(+" + investedStars.ToString(0) + "★)";
            // Button 1 resets every bonus, while button 3 refunds only the permanent variables
            // whose invested stars are shown on its label.
            popup.Button1Action = () => _app.Sync(() => _app.StarBonuses.Respec(StarBonuses.RespecType.All));
            popup.Button3Action = () => _app.Sync(() => _app.StarBonuses.Respec(StarBonuses.RespecType.PermanentVariables));
            await Popup.TryPush(Navigation, popup);
        }

        public async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }

        private void UpdateStarCountLabel()
        {
            // The amount is read on the calling thread, but the label is set on the main thread
            // because it is UI.
            BigNumber usableStarAmount = _app.Stars.UsableAmount;
            Device.BeginInvokeOnMainThread(
            () =>
            {
                if (usableStarAmount >= _maxStarsDisplay)
                    StarCount.LaTeX = usableStarAmount.ToString(0);
                else
                    StarCount.LaTeX = usableStarAmount.ToInt().ToString();
            });
        }
    }
}
