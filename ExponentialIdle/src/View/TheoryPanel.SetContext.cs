/*
 * Pushes one theory's display state into the panel's bound context, builds and fills the
 * quaternary value rows, then shows any first-time instruction popups. Each scalar argument is
 * copied into _context, with heights multiplied by the UI scale and font sizes taken from app
 * resources times the given scale factors. The quaternary grid is rebuilt only when the row count
 * changes, while the row texts are rewritten on every call that passes values. Unless fromInit is
 * set, session flags are read up front and an async local routine awaits each popup in turn before
 * refreshing the currency bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSharpMath.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	public partial class TheoryPanel : ContentView
	{
		/// <summary>
		/// Sentinel compared by reference, not by value, so only this exact instance blanks a
		/// quaternary row; an equal string built elsewhere is shown as ordinary text.
		/// </summary>
		private static string _invalidValue = "Invalid Value";
		
		/// <summary>
		/// Sets the theory in the theory panel.
		/// </summary>
		/// <param name="theory">The theory to show.</param>
		/// <param name="theoryName">The theory name to display.</param>
		/// <param name="primaryEquation">The primary equation to display.</param>
		/// <param name="primaryEquationHeight">The height of the primary equation. Default: 28.</param>
		/// <param name="secondaryEquation">The secondary equation to display.</param>
		/// <param name="secondaryEquationHeight">The height of the secondary equation. Default: 20.</param>
		/// <param name="tertiaryEquation">The tertiary equation to display. Default: empty.</param>
		/// <param name="quaternaryValues">The quaternary equation names.</param>
		/// <param name="canPublish">Whether the publish button is enabled. If not visible, this is ignored.</param>
		/// <param name="isLeftArrowVisible">Whether the left arrow on the theory name is visible.</param>
		/// <param name="isRightArrowVisible">Whether the right arrow on the theory name is visible.</param>
		/// <param name="isPermanentAffordable">Whether permanent upgrades are affordable.</param>
		/// <param name="isUpgradeAffordable">Whether permanent or temporary upgrades are affordable.</param>
		public void SetContext(Theory theory, string theoryName = null, string primaryEquation = null, double primaryEquationHeight = 28,
			string secondaryEquation = null, double secondaryEquationHeight = 20, string tertiaryEquation = "", bool isResetStageSupported = true,
			bool isPublicationAvailable = false, bool canPublish = false, bool isLeftArrowVisible = false, bool isRightArrowVisible = false,
			List<string> quaternaryValues = null, double primaryEquationScale = 1, double secondaryEquationScale = 1, bool isPermanentAffordable = false,
			bool isUpgradeAffordable = false, bool fromInit = false, int unlockedTheoryCount = 0, BigNumber firstCurrency = null)
		{
			double scale = AppServices.Instance.UI.Scale;
			// The tap-to-select prompt and the theory view are mutually exclusive, both decided by
			// whether a theory is given.
			_context.IsTapToSelectVisible = theory == null;
			_context.IsTheoryVisible = theory != null;
			_context.TheoryName = theoryName;
			_context.PrimaryEquation = primaryEquation;
			// Height arguments are in unscaled units; for example the default 28 at a UI scale of
			// 1.5 becomes 42.
			_context.PrimaryEquationHeight = primaryEquationHeight * scale;
			// Font size is the resource value, stored as a short, times the caller's factor, so a
			// factor of 1 keeps the resource size; the UI scale is not applied here.
			_context.PrimaryEquationFontSize = (short)Application.Current.Resources["MathFontSize14"] * primaryEquationScale;
			_context.SecondaryEquation = secondaryEquation;
			_context.SecondaryEquationHeight = secondaryEquationHeight * scale;
			_context.SecondaryEquationFontSize = (short)Application.Current.Resources["MathFontSize11"] * secondaryEquationScale;
			_context.TertiaryEquation = tertiaryEquation;
			_context.IsResetStageAvailable = isResetStageSupported;
			_context.IsPublicationAvailable = isPublicationAvailable;
			// The publish control stays present when publishing is not possible but is drawn at
			// half opacity.
			_context.PublicationOpacity = canPublish ? 1 : 0.5;
			_context.IsLeftArrowVisible = isLeftArrowVisible;
			_context.IsRightArrowVisible = isRightArrowVisible;
			// A null list collapses the quaternary column to zero width; otherwise it is 128 units
			// scaled, e.g. 192 at scale 1.5.
			_context.QuaternaryEquationWidth = quaternaryValues == null ? 0 : 128 * scale;
			if (_upgradeList != null)
				_upgradeList.SetSwitchHighlight(isPermanentAffordable);
			if (_permanentUpgradeList != null)
				_permanentUpgradeList.SetSwitchHighlight(isUpgradeAffordable);
			
			// Rows persist between calls and are rebuilt only when the count changes or the list
			// is null, which clears them; a same-length update just rewrites the label texts
			// below.
			if (quaternaryValues == null || quaternaryValues.Count != _quaternaryValues.Count)
			{
				QuaternaryGrid.Children.Clear();
				_quaternaryValues.Clear();
				if (quaternaryValues != null)
				{
					// Row names come from the theory's own QuaternaryValues, read through
					// _app.Sync, not from the caller's list; a null name gets an empty left-hand
					// side.
					var names = _app.Sync(() => theory.QuaternaryValues.Select(v => v?.Name)).ToList();
					for (var i = 0; i < names.Count; i++)
					{
						var lhs = new MathView
						{
							Style = Resources["QuaternaryLayerParam"] as Style,
							LaTeX = names[i] == null ? "" : $"{names[i]}\\;\\!\\,="
						};
						var rhs = new Label
						{
							Style = Resources["QuaternaryLayerValue"] as Style,
						};

						QuaternaryGrid.Children.Add(lhs, 0, i);
						QuaternaryGrid.Children.Add(rhs, 1, i);
						// _quaternaryValues holds only the right-hand labels, one per row in
						// order, which the fill loop below writes by position.
						_quaternaryValues.Add(rhs);
					}
				}
			}
			if (quaternaryValues != null)
			{
				for (var i = 0; i < quaternaryValues.Count; i++)
				{
					if (ReferenceEquals(quaternaryValues[i], _invalidValue))
					{
						_quaternaryValues[i].Text = "";
						_quaternaryValues[i].Opacity = 1;
					}
					else
					{
						// A null value means locked: the label shows _stringLocked at half
						// opacity, while real values and the sentinel stay fully opaque.
						_quaternaryValues[i].Text = quaternaryValues[i] ?? _stringLocked;
						_quaternaryValues[i].Opacity = quaternaryValues[i] == null ? 0.5 : 1;
					}
				}
			}

			// During initialisation no popups are shown and the currency bar is refreshed at once.
			if (fromInit)
			{
				UpdateCurrencyBar();
				return;
			}

			// Flags are read once before Push runs, so its checks use the state at call time even
			// though Push sets them as it goes.
			var hasSeenFirstTheory = _app.Session.HasSeenFirstTheory;
			var hasSeenSecondTheory = _app.Session.HasSeenSecondTheory;
			var hasSeenLastTheory = _app.Session.HasSeenLastTheory;
			var hasSeenTheoryUpgradePanel = _app.Session.HasSeenTheoryUpgradePanel;
			var hasSeenPublication = _app.Session.HasSeenPublication;

			// Being async void, Push lets SetContext return without waiting; each popup is
			// awaited, so several qualifying popups show one after another in this fixed order,
			// and the currency bar updates only after the last.
			async void Push()
			{
				if (theory != null && !hasSeenFirstTheory)
				{
					// The flag is set before the popup is awaited, so a later SetContext call made
					// while the popup is open does not queue it again.
					_app.Sync(() => _app.Session.HasSeenFirstTheory = true);
					await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.FirstTheory));
				}
				if (!hasSeenSecondTheory && unlockedTheoryCount >= 2)
				{
					_app.Sync(() => _app.Session.HasSeenSecondTheory = true);
					await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.SecondTheory));
				}
				if (!hasSeenLastTheory && theory?.Id == 8)
				{
					_app.Sync(() => _app.Session.HasSeenLastTheory = true);
					await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.LastTheory));
				}
				// The upgrade-panel instructions need theory Id 0, no publication yet and first
				// currency above _firstTheoryInstructionLimit.
				if (!hasSeenTheoryUpgradePanel && theory?.Id == 0 && !isPublicationAvailable &&
					firstCurrency > _firstTheoryInstructionLimit)
				{
					_app.Sync(() => _app.Session.HasSeenTheoryUpgradePanel = true);
					await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.TheoryUpgradePanel));
				}
				if (isPublicationAvailable && !hasSeenPublication)
				{
					_app.Sync(() => _app.Session.HasSeenPublication = true);
					await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.FirstPublication));
				}
				UpdateCurrencyBar();
			}

			Push();
		}
	}
}
