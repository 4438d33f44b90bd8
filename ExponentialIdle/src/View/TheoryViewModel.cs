using ExponentialIdle.View;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
	///
	/// This class represents the view model for each theory which specifies what texts
	/// will be displayed and what will be the outcome of these views.
	///
	public class TheoryViewModel : NotifyPropertyChangedBase
	{
		private readonly App _app;
		private readonly INavigation _navigation;

		///
		/// Associated <see cref="Theory"/> which this view model represents.
		///
		public Theory Theory { get; set; }
		///
		/// Name of the theory.
		///
		public string Name { get; set; }
		///
		/// Command which is invoked when this theory has been pressed.
		///
		public ICommand TheoryTapped { get; set; }

		private string _tauValue = "τ₁ = 0";
		///
		/// String to be displayed for tau value, otherwise empty string.
		///
		public string TauValue
		{
			get => _tauValue;
			set => SetField(ref _tauValue, value);
		}

		private string _completionValue = "";
		///
		/// String to be displayed for theory completion, otherwise empty string.
		///
		public string CompletionValue
		{
			get => _completionValue;
			set => SetField(ref _completionValue, value);
		}

		private bool _displayName = true;
		private string _stringInterrogationMarks = Localization.Get("AchievementPage6");
		private string _completion = Localization.Get("TheoryCompletion");
		private string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;

		///
		/// Creates a new instance of <see cref="TheoryViewModel"/>.
		///
		/// Reference to the application
		/// Instances related to navigation for other pages
		/// Reference to <see cref="Theory"/>
		/// Instance of <see cref="Theories"/> for determining position
		/// Instance of <see cref="Researches"/> for determining if theory shall be hidden
		public TheoryViewModel(App app, INavigation navigation, Theory theory, Theories theories, Researches researches)
		{
			_app = app;
			_navigation = navigation;
			Theory = theory;
			TheoryTapped = new Command(() => OnTheoryTapped());

			Name = theory.Name;

			// hide theories beyond the max unlocked one, and the 9th theory until it is unlocked
			int index = theories.TheoryList.IndexOf(theory);
			// Worked example: with MaxUnlockedTheories = 8, index 8 passes the first test, but the
			// second one still hides it until MaxUnlockedTheories reaches 9.
			if (index > researches.MaxUnlockedTheories || (index == 8 && researches.MaxUnlockedTheories < 9))
			{
				Name = _stringInterrogationMarks;
				_displayName = false;
			}
		}

		///
		/// Updates this theory data with given data and returns dispatcher <see cref="Action"/> for them.
		///
		public Action Update()
		{
			// variables for closure so we don't get values changed after this method call
			bool isTauSupported = Theory.IsTauSupported();
			bool isCompletionSupported = Theory.IsCompletionSupported();
			BigNumber tauValue = Theory.Tau;
			int completion = Theory.GetCompletion();

			return new Action(() =>
			{
				if (_displayName)
				{
					string tauMsg = "";
					if (isTauSupported)
					{
						tauMsg = $"{Theory.Symbol} = {tauValue.ToString(2, 1, BigNumber.ToStringRoundingRule.Down)}";
						// The separator is added only when a completion part will follow it.
						if (isCompletionSupported)
							tauMsg += ", ";
					}
					string completionMsg = "";
					if (isCompletionSupported)
					{
						// The active language's AntiDirectionCharacter is placed directly before
						// the completion number.
						completionMsg = Localization.Format(_completion, _stringAntiDirectionCharacter + $"{completion}");
					}

					TauValue = tauMsg;
					CompletionValue = completionMsg;
				}
				else
				{
					// Only the tau line shows the placeholder. CompletionValue keeps its initial
					// empty string for hidden theories.
					TauValue = _stringInterrogationMarks;
				}
			});
		}

		private async void OnTheoryTapped()
		{
			AppServices.Instance.Sound.PlayClick();
			
			if (Theory.IsUnlocked)
			{
				// The active theory is read through the game thread. Null means no theory is
				// running, so the chosen one starts without asking.
				var currentTheory = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Theories.ActiveTheory);
				if (currentTheory != null)
				{
					// Tapping the theory that is already active only closes the popup.
					if (currentTheory.Id == Theory.Id)
					{
						await Popup.PopAsync(_navigation);
					}
					else
					{
						GenericPopup popup = GenericPopup.CreateConfirmation(_app);
						popup.Title = Theory.Name;
						popup.Message1 = Localization.Get("ChangeTheoryConfirmMsg");
						// The switch happens only if the player presses the confirm button.
						popup.Button1ActionAsync = StartSelectedTheoryAsync;
                        await Popup.TryPush(_navigation, popup);
					}
				}
				else
				{
					await StartSelectedTheoryAsync();
				}
			}
			else
			{
                await Popup.TryPush(_navigation, GenericPopup.CreateInformation(_app, Localization.Get("TheoryPopupLockedTitle"),
						        Localization.Get("TheoryPopupLockedMsg")));
			}
		}

		private async Task StartSelectedTheoryAsync()
		{
			// StartTheory runs on the game thread, and the popup is closed only after the call
			// returns.
			_app.TimeUpdater.SynchronizeWithGameThread(() => { _app.Theories.StartTheory(Theory.Id); });
			await Popup.PopAsync(_navigation); //start applied pop	
		}
	}
}
