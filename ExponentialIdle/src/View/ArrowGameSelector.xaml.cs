/*
 * Shows a popup that lists four arrow minigame difficulties, with each button labelled by its star
 * reward. Each reward is worked out on the game thread from the difficulty's size and a base
 * probability. That probability comes from the maximum base dt multiplied by the delta
 * multipliers. Clicking a difficulty plays a click, closes this popup, then opens the arrow game
 * for that size.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArrowGameSelector : PopupContentView
	{
		private readonly App _app;
		
		public ArrowGameSelector(App app)
		{
			_app = app;
			InitializeComponent();

			Title = Localization.Get("Minigame10");

			Minigame arrow = _app.Minigames.Arrow;
			int easyReward = GetReward(arrow.EasySize);
			int mediumReward = GetReward(arrow.MediumSize);
			int hardReward = GetReward(arrow.HardSize);
			int expertReward = GetReward(arrow.ExpertSize);
			EasyButton.Text = Localization.Get("Minigame11") + " - " + getStarString(easyReward);
			MediumButton.Text = Localization.Get("Minigame12") + " - " + getStarString(mediumReward);
			HardButton.Text = Localization.Get("Minigame13") + " - " + getStarString(hardReward);
			ExpertButton.Text = Localization.Get("MinigameExpert") + " - " + getStarString(expertReward);

			string getStarString(int star) => Localization.Pluralize("Star", star);
		}

		private int GetReward(int size)
		{
			int reward = 0;

			// The result comes back through the captured local `reward`, so this method returns
			// whatever the callback wrote, or 0 if the callback has not run.
			_app.TimeUpdater.SynchronizeWithGameThread(() => {
				double baseProb = _app.Stars.GetEffectiveProbability(1, (_app.Statistics.MaxBaseDt*_app.Time.DeltaMultipliers).ToDouble());

				Minigame arrow = _app.Minigames.Arrow;
				reward = arrow.GetReward(size, baseProb);
			});

			return reward;
		}

		private async void OnEasyClicked(object sender, EventArgs e)
		{
			await OnDifficultyClicked(_app.Minigames.Arrow.EasySize);
		}

		private async void OnMediumClicked(object sender, EventArgs e)
		{
			await OnDifficultyClicked(_app.Minigames.Arrow.MediumSize);
		}

		private async void OnHardClicked(object sender, EventArgs e)
		{
			await OnDifficultyClicked(_app.Minigames.Arrow.HardSize);
		}
		
		private async void OnExpertClicked(object sender, EventArgs e)
		{
			await OnDifficultyClicked(_app.Minigames.Arrow.ExpertSize);
		}

		private async Task OnDifficultyClicked(int encodedSize)
		{
			AppServices.Instance.Sound.PlayClick();
			// This popup is closed before the game popup is shown, so the two are never stacked.
			await Popup.PopAsync(Navigation);

			// The reward is passed as a lambda, so it is recomputed from the current game state
			// each time the game calls it, not fixed at selection time.
			await MinigameCallSite.ShowPopup(Navigation, new ArrowGame(_app, encodedSize, () => GetReward(encodedSize)));
		}
	}
}
