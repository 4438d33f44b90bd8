/*
 * Shows a popup offering three difficulty levels for the fifteen minigame, each button labelled
 * with the star reward for that size. Rewards are computed once in the constructor, on the game
 * thread, from the minigame's sizes and the player's current stats. A click closes this popup and
 * then opens the game for the chosen size.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FifteenGameSelector : PopupContentView
    {
        private readonly App _app;
        private readonly int _easyStarReward, _mediumStarReward, _hardStarReward;

        public FifteenGameSelector(App app)
        {
            _app = app;

            InitializeComponent();
            Title = Localization.Get("Minigame10");

            // All three rewards are fixed here, so the button labels do not change while the popup
            // stays open.
            Minigame m = _app.Minigames.Fifteen;
            _easyStarReward = GetReward(m.EasySize);
            _mediumStarReward = GetReward(m.MediumSize);
            _hardStarReward = GetReward(m.HardSize);
            EasyButton.Text = Localization.Get("Minigame11") + " - " + getStarString(_easyStarReward);
            MediumButton.Text = Localization.Get("Minigame12") + " - " + getStarString(_mediumStarReward);
            HardButton.Text = Localization.Get("Minigame13") + " - " + getStarString(_hardStarReward);

            // Local helper that turns a reward count into the localized, pluralized star text
            // shown after each difficulty label.
            string getStarString(int star)
            {
                return Localization.Pluralize("Star", star);
            }
        }

        private int GetReward(int size)
        {
            int starReward = 0;
            // The lambda writes into the captured local, which is read once the synchronized call
            // returns.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                // The probability is derived from the best base tick scaled by the current delta
                // multipliers.
                double effectiveProbability = _app.Stars.GetEffectiveProbability(1, (_app.Statistics.MaxBaseDt * _app.Time.DeltaMultipliers).ToDouble());
                Minigame m = _app.Minigames.Fifteen;
                starReward = m.GetReward(size, effectiveProbability);
            });
            return starReward;
        }

        private async void OnEasyClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Fifteen.EasySize, _easyStarReward);
        }

        private async void OnMediumClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Fifteen.MediumSize, _mediumStarReward);
        }

        private async void OnHardClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Fifteen.HardSize, _hardStarReward);
        }

        private async Task OnDifficultyClicked(int size, int starReward)
        {
            AppServices.Instance.Sound.PlayClick();
            // The selector is popped before the game opens, so it is not left beneath it.
            await Popup.PopAsync(Navigation);
            // The game gets a delegate instead of the cached reward, so it can recompute the
            // reward for this size from the stats at the time it calls it.
            await MinigameCallSite.ShowPopup(Navigation, new FifteenGame(_app, size, () => GetReward(size)));
        }
    }
}
