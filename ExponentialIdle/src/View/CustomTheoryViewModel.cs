/*
 * Backs one custom theory entry with bindable name, tau and completion strings plus two tap
 * commands. The constructor stores getter delegates and fills the strings at once through Update.
 * Update reads the values when called and returns an action that only formats them and assigns the
 * properties. Both taps first run CheckIfLocal, which may offer a download. Tapping the theory
 * then starts it, closes the popup if it is already active, or asks before switching.
 */
using Microcharts;
using Microcharts.Forms;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	public class CustomTheoryViewModel : NotifyPropertyChangedBase
	{
		bool _isNew;
		private string _name = "";
		private string _tauValue = "τ₁ = 0";
		private string _completionValue = "";
		string _completion = Localization.Get("TheoryCompletion");
		string _newString = Localization.Get("CustomTheoryNew");
		string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;
		public string ScriptId { get; private set; }

		Func<string> _getName;
		Func<BigNumber> _getTau;
		Func<int> _getCompletion;
		string _id;
		string _symbol;

		readonly App _app;
		readonly INavigation _navigation;
		
		public ICommand TheoryTapped { get; set; }
		public ICommand TheorySettingsTapped { get; set; }
		public string Name { get => _name; set => SetField(ref _name, value); }
		public string TauValue { get => _tauValue; set => SetField(ref _tauValue, value); }
		public string CompletionValue { get => _completionValue; set => SetField(ref _completionValue, value); }
		public bool IsOfficial { get; set; }
		public int ReleaseOrder { get; private set; }
		/// <summary>
		/// Returns true if the theory is loaded directly from repository.
		/// </summary>
		public bool IsFromRepository { get; private set; }

		public CustomTheoryViewModel(App app, INavigation navigation, bool isNew, bool isOfficial, string url, string id, Func<string> getName, string symbol, Func<BigNumber> getTau, Func<int> getCompletion)
		{
			_app = app;
			_navigation = navigation;
			ScriptId = id;
			_getName = getName;
			_isNew = isNew;
			_id = id;
			_symbol = symbol;
			_getTau = getTau;
			_getCompletion = getCompletion;
			IsOfficial = isOfficial;
			ReleaseOrder = app.CustomTheories.GetTheoryReleaseOrder(id);
			IsFromRepository = CustomTheoryRepository.IsFromRepository(url);

			TheoryTapped = new Command(() =>
			{
				OnTheoryTapped();
			});
			TheorySettingsTapped = new Command(() =>
			{
				OnTheorySettingsTapped();
			});

			// The outer call reads the current values and the inner call applies them, so the
			// properties are filled before any binding reads them.
			Update()();
		}

		/// <summary>
		/// A null getter marks that value as unsupported, and its text is then left out. The values
		/// are captured here, so the returned action shows them as they were at this call.
		/// </summary>
		public Action Update()
		{
			var name = _getName();
			bool isTauSupported = _getTau != null;
			bool isCompletionSupported = _getCompletion != null;
			var tauValue = _getTau?.Invoke() ?? BigNumber.Zero;

			var completion = _getCompletion?.Invoke() ?? 0;
			return () =>
			{
				string tauStr = "";
				if (isTauSupported)
				{
					// Tau is capped at MaxContributingTau. When the raw value is above the cap,
					// the capped value is shown first and the raw value follows in parentheses.
					var effectiveTau = tauValue.Min(CustomTheory.MaxContributingTau);
					tauStr = $"{_symbol} = {effectiveTau.ToString(2, 1, BigNumber.ToStringRoundingRule.Down)}";
					if (effectiveTau != tauValue)
					{
						tauStr += $" ({tauValue.ToString(2, 1, BigNumber.ToStringRoundingRule.Down)})";
					}
					// The comma is added only when completion text will follow.
					if (isCompletionSupported)
					{
						tauStr += ", ";
					}
				}				

				string completionStr = "";
				if (isCompletionSupported)
				{
					completionStr = Localization.Format(_completion, _stringAntiDirectionCharacter + completion.ToString());
				}

				// The new marker is appended even when completion is unsupported, and then it is
				// the whole completion string.
				if (_isNew)
				{
					completionStr += _newString;
				}

				Name = name;
				TauValue = tauStr;
				CompletionValue = completionStr;
			};
		}

		private async void OnTheoryTapped()
		{
			// The popup is captured before any await so ConfirmedPlay closes this popup rather
			// than whatever is on top later.
			var currentPopup = Popup.GetCurrentPopupPage();

			AppServices.Instance.Sound.PlayClick();
			var result = await CheckIfLocal(ScriptId);
			if (!result)
			{
				return;
			}

			// If the active theory is not a CustomTheory, the cast gives null and the tapped
			// theory starts without confirmation.
			var theory = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.CustomTheories.ActiveTheory as CustomTheory);
			if (theory == null)
			{
				await ConfirmedPlay();
			}
			else
			{
				if (theory.ScriptId == _id)
				{
					await Popup.PopAsync(_navigation);
					return;
				}
				else
				{
					GenericPopup popup = GenericPopup.CreateConfirmation(_app);
					popup.Title = Name;
					popup.Message1 = Localization.Get("ChangeTheoryConfirmMsg");
					// Switching from another running theory waits for confirmation, and
					// ConfirmedPlay runs only from the first button.
					popup.Button1ActionAsync = ConfirmedPlay;
					await Popup.TryPush(_navigation, popup);
					return;
				}
			}

			async Task ConfirmedPlay()
			{
				_app.TimeUpdater.SynchronizeWithGameThread(() => _app.CustomTheories.StartTheory(_id, null));
				await Popup.PopAsync(_navigation, currentPopup);
			}
		}

		private async void OnTheorySettingsTapped()
		{
			AppServices.Instance.Sound.PlayClick();
			// The download result is ignored, so the settings popup opens whether or not the
			// theory is available locally.
			await CheckIfLocal(ScriptId);
			await Popup.TryPush(_navigation, new CustomTheorySettingsPopup(_app, ScriptId));
		}

		/// <summary>
		/// Returns true when a descriptor exists and false when neither a descriptor nor a state
		/// exists. Otherwise it offers to download from the state's Url and waits for the user's
		/// choice.
		/// </summary>
		async Task<bool> CheckIfLocal(string scriptId)
		{
			CustomTheoryDescriptor? descriptor = null;
			CustomTheoryState? state = null;
			_app.Sync(() =>
			{
				_app.CustomTheories.GetDescriptorById(scriptId, out descriptor);
				_app.CustomTheories.GetStateById(scriptId, out state);
			});

			if (descriptor != null)
			{
				return true;
			}
			if (state == null)
			{
				return false;
			}
			var popup = GenericPopup.CreateConfirmation(_app);
			popup.Title = state == null ? Localization.Get("CustomTheoryPopupTitle") : state.Name;
			popup.Message1 = Localization.Get("CustomTheoryAskDownload1");
			popup.Message2 = Localization.Get("CustomTheoryAskDownload2");

			// The first of these settles the task: download finished, second button, or dismissal
			// without a button. TrySetResult ignores any later attempts.
			var result = new TaskCompletionSource<bool>();
			bool isButtonClicked = false;
			// The flag is set before the popup closes on a button press, so DisappearingAction
			// does not report false while the download is still running.
			popup.PrePopButtonAction = _ => { isButtonClicked = true; };
			popup.Button1ActionAsync += async () =>
			{
				bool downloaded = await CustomTheoryDownloader.Download(_navigation, _app, state.Url);
				result.TrySetResult(downloaded);
			};
			popup.Button2Action = () => { result.TrySetResult(false); };
			popup.DisappearingAction = () => { if (!isButtonClicked) { result.TrySetResult(false); } };

			await Popup.TryPush(_navigation, popup);
			return await result.Task;
		}
	}
}
