/*
 * Lets the player pick a difficulty for the Torus minigame, each choice showing how many stars it
 * awards. The reward for each board size is computed once, in the constructor, and the results
 * label the three buttons. Each button handler hands its size to one shared routine, which plays a
 * click, closes this popup and opens the game. The game also gets a callback that recomputes the
 * reward for that size whenever it is called.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TorusGameSelector : PopupContentView
    {
        private readonly App _app;
        /// <summary>
        /// These rewards are fixed at construction and only feed the button labels.
        /// </summary>
        private readonly int _easyStarReward;
        private readonly int _mediumStarReward;
        private readonly int _hardStarReward;

        public TorusGameSelector(App app)
        {
            _app = app;

            // Must run before the button texts are set, since it creates the buttons.
            InitializeComponent();

            Title = Localization.Get("Minigame10");

            var torusMinigame = _app.Minigames.Torus;
            _easyStarReward = GetReward(torusMinigame.EasySize);
            _mediumStarReward = GetReward(torusMinigame.MediumSize);
            _hardStarReward = GetReward(torusMinigame.HardSize);

            EasyButton.Text = Localization.Get("Minigame11") + " - " + getStarString(_easyStarReward);
            MediumButton.Text = Localization.Get("Minigame12") + " - " + getStarString(_mediumStarReward);
            HardButton.Text = Localization.Get("Minigame13") + " - " + getStarString(_hardStarReward);

            string getStarString(int star)
            {
                return Localization.Pluralize("Star", star);
            }
        }

        /// <summary>
        /// The reward is assigned inside the callback, so the method returns whatever the callback
        /// has stored when SynchronizeWithGameThread returns, and 0 if it has not run yet.
        /// </summary>
        private int GetReward(int size)
        {
            var reward = 0;
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                var probability = _app.Stars.GetEffectiveProbability(1, (_app.Statistics.MaxBaseDt * _app.Time.DeltaMultipliers).ToDouble());
                var minigame = _app.Minigames.Torus;
                reward = minigame.GetReward(size, probability);
            });
            return reward;
        }

        private async void OnEasyClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Torus.EasySize, _easyStarReward);
        }

        private async void OnMediumClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Torus.MediumSize, _mediumStarReward);
        }

        private async void OnHardClicked(object sender, EventArgs e)
        {
            await OnDifficultyClicked(_app.Minigames.Torus.HardSize, _hardStarReward);
        }

        private async Task OnDifficultyClicked(int size, int starReward)
        {
            AppServices.Instance.Sound.PlayClick();
            // The popup is closed before the game popup is shown.
            await Popup.PopAsync(Navigation);
            await MinigameCallSite.ShowPopup(Navigation, new TorusGame(_app, size, () => GetReward(size)));
        }
    }
}
