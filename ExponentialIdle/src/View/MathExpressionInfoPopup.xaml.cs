/*
 * Builds a popup for editing one expression bundle and lists, as LaTeX rows, the constants,
 * parameters, operators and functions that can be used in it. The constructor reads the expression
 * text and three progress flags through the app's synchronization helpers, then fills the four
 * grids; some parameter and function rows appear only when those flags are set. While the popup is
 * visible it is subscribed to the time updater's tick event and shows the bundle's latest result
 * or error after each tick. Edits to the entry are written back to the bundle through the
 * game-thread synchronizer.
 */
#pragma warning disable RECS0165

using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MathExpressionInfoPopup : PopupContentView {
		/// <summary>
		/// Kept for tick subscription, state reads and synchronized writes after construction.
		/// </summary>
		private App _app;
		/// <summary>
		/// Shared with the game loop; its text, Expression and Exception are read or written here.
		/// </summary>
		private Expressions.Bundle _expressionBundle;

		public MathExpressionInfoPopup(App app, Expressions.Bundle expressionBundle) {
			_app = app;
			_expressionBundle = expressionBundle;

			InitializeComponent();

			Title = Localization.Get("MathExpTitle");
			IsPeekable = true;

			// The entry starts with the bundle's current text, read through the game-thread
			// synchronizer.
			MathExpressionEntry.Text = app.TimeUpdater.SynchronizeWithGameThread(() => _expressionBundle.ExpressionString);

			// These flags decide which optional rows are added below; they are read once, so the
			// list does not change while the popup stays open.
			bool hasSupremacy = _app.Sync(() => _app.Statistics.SupremacyCount > 0);
			bool hasGraduation = _app.Sync(() => _app.Statistics.GraduationCount > 0);
			bool hasSeenTheory = _app.Sync(() => _app.Session.HasSeenTheories);

			string description = Localization.Get("MathExpDescription");
			Description1String.Text = description;
			Description2String.Text = description;
			Description3String.Text = description;
			Description4String.Text = description;

			int row;

			// Each grid restarts the counter at 0, and the pre-increment places its first entry in
			// row 1.
			row = 0;
			ConstantString.Text = Localization.Get("MathExpConstant");
			// For right-to-left languages the numeric hint is placed before the symbol instead of
			// after it.
			AddConstant(++row, "\\text{pi}", Localization.ActiveLanguage.IsRTL
				? "\\text{(}3.14\\text{...) }\\pi"
				: "\\pi\\text{ (}3.14\\text{...)}");
			// The number is passed to Localization.Format as "}2.71\text{...", so the outer
			// \text{...} is closed before it and reopened after it.
			AddConstant(++row, "e", "\\text{" + Localization.Format(Localization.Get("MathExpEulerNumber"), "}2.71\\text{...") + "}");

			row = 0;
			ParameterString.Text = Localization.Get("MathExpParameter");
			// Row numbers stay contiguous whatever the flags are, because row only advances when a
			// row is added. For example, with neither supremacy nor graduation, f, pf and lf take
			// rows 1, 2 and 3.
			AddParameter(++row, "\\text{f}", "f(t)");
			// Inserted symbols are wrapped as "}symbol\text{", which splices them between closing
			// and reopening \text braces so they render as math inside the localized sentence.
			AddParameter(++row, "\\text{pf}", "\\text{" + Localization.Format(Localization.Get("MathExpPrestigeF"), "}f(t)\\text{") + "}");
			if (hasSupremacy) {
				AddParameter(++row, "\\text{sf}", "\\text{" + Localization.Format(Localization.Get("MathExpSupremacyF"), "}f(t)\\text{") + "}");
			}
			if (hasGraduation) {
				AddParameter(++row, "\\text{gf}", "\\text{" + Localization.Format(Localization.Get("MathExpGraduationF"), "}f(t)\\text{") + "}");
			}
			AddParameter(++row, "\\text{lf}", "\\text{" + Localization.Format(Localization.Get("MathExpLifetimeF"), "}f(t)\\text{") + "}");

			AddParameter(++row, "\\text{t}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}t\\text{") + "}");
			AddParameter(++row, "\\text{dt}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}dt\\text{") + "}");

			AddParameter(++row, "\\text{b}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}b\\text{") + "}");
			AddParameter(++row, "\\text{db}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}db\\text{") + "}");
			AddParameter(++row, "\\text{pb}", "\\text{" + Localization.Format(Localization.Get("MathExpPrevValueOf"), "}b\\text{") + "}");

			AddParameter(++row, "\\text{x}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}x\\text{") + "}");
			if (hasSupremacy) {
				// The left column uses the plain names x1 and x8 inside \text, while the
				// description shows them as subscripted math symbols.
				AddParameter(
					++row,
					"\\text{" + Localization.Format(Localization.Get("MathExpValueOfX1ToX8"), "x1", "x8") + "}",
					"\\text{" + Localization.Format(Localization.Get("MathExpValueOfXi"), "}x_1\\text{", "}x_8\\text{") + "}");
			}

			AddParameter(++row, "\\text{mu}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}\\mu\\text{") + "}");
			AddParameter(++row, "\\text{dmu}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}d\\mu\\text{") + "}");
			if (hasSupremacy) {
				AddParameter(++row, "\\text{psi}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}\\psi\\text{") + "}");
			}
			if (hasSupremacy) {
				AddParameter(++row, "\\text{dpsi}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}d\\psi\\text{") + "}");
			}
			if (hasGraduation) {
				AddParameter(++row, "\\text{sigma}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}\\sigma\\text{") + "}");
			}
			if (hasGraduation) {
				AddParameter(++row, "\\text{dsigma}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}d\\sigma\\text{") + "}");
			}
			if (hasGraduation) {
				AddParameter(++row, "\\text{phi}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}\\varphi\\text{") + "}");
			}
			// Tau is listed only once theories have been seen in this session, not based on
			// supremacy or graduation.
			if (hasSeenTheory) {
				AddParameter(++row, "\\text{tau}", "\\text{" + Localization.Format(Localization.Get("MathExpValueOf"), "}\\tau\\text{") + "}");
			}

			AddParameter(++row, "\\text{pt}", "\\text{" + Localization.Get("MathExpSecondsPrestige") + "}");
			if (hasSupremacy) {
				AddParameter(++row, "\\text{st}", "\\text{" + Localization.Get("MathExpSecondsSupremacy") + "}");
			}
			if (hasGraduation) {
				AddParameter(++row, "\\text{gt}", "\\text{" + Localization.Get("MathExpSecondsGraduation") + "}");
			}
			AddParameter(++row, "\\text{ppt}", "\\text{" + Localization.Get("MathExpDurationPrestige") + "}");
			if (hasSupremacy) {
				AddParameter(++row, "\\text{pst}", "\\text{" + Localization.Get("MathExpDurationSupremacy") + "}");
			}
			AddParameter(++row, "\\text{tr}", "\\text{" + Localization.Get("MathExpTickRate") + "}");

			row = 0;
			OperatorString.Text = Localization.Get("MathExpOperator");
			AddOperator(++row, "<", "\\text{" + Localization.Get("MathExpLT") + "}");
			AddOperator(++row, ">", "\\text{" + Localization.Get("MathExpGT") + "}");
			AddOperator(++row, "<=", "\\text{" + Localization.Get("MathExpLE") + "}");
			AddOperator(++row, ">=", "\\text{" + Localization.Get("MathExpGE") + "}");
			AddOperator(++row, "\\&\\&", "\\text{" + Localization.Get("MathExpAnd") + "}");
			AddOperator(++row, "||", "\\text{" + Localization.Get("MathExpOr") + "}");
			AddOperator(++row, "+", "\\text{" + Localization.Get("MathExpAdd") + "}");
			AddOperator(++row, "-", "\\text{" + Localization.Get("MathExpSub") + "}");
			AddOperator(++row, "*", "\\text{" + Localization.Get("MathExpMult") + "}");
			AddOperator(++row, "/", "\\text{" + Localization.Get("MathExpDiv") + "}");
			// The spacing commands before \hat{} add room in front of the caret when it is
			// rendered.
			AddOperator(++row, "\\;\\;\\hat{}", "\\text{" + Localization.Get("MathExpPow") + "}");

			row = 0;
			FunctionString.Text = Localization.Get("MathExpFunction");
			AddFunction(++row, "\\ln", "\\text{" + Localization.Get("MathExpLogN") + "}");
			AddFunction(++row, "\\text{log10}", "\\text{" + Localization.Get("MathExpLog10").Replace("01", "10") + "}");
			AddFunction(++row, "\\text{log2}", "\\text{" + Localization.Get("MathExpLog2") + "}");
			AddFunction(++row, "\\text{sqrt}", "\\text{" + Localization.Get("MathExpSqrt") + "}");
			AddFunction(++row, "\\text{abs}", "\\text{" + Localization.Get("MathExpAbs") + "}");
			AddFunction(++row, "\\min", "\\text{" + Localization.Get("MathExpMin") + "}");
			AddFunction(++row, "\\max", "\\text{" + Localization.Get("MathExpMax") + "}");
			AddFunction(++row, "\\text{floor}", "\\text{" + Localization.Get("MathExpFloor") + "}");
			AddFunction(++row, "\\text{ceiling}", "\\text{" + Localization.Get("MathExpCeiling") + "}");
			AddFunction(++row, "\\text{smooth}", "\\text{" + Localization.Get("MathExpSmooth") + "}");
			AddFunction(++row, "\\text{d}", "\\text{" + Localization.Get("MathExpRate") + "}");
			AddFunction(++row, "\\text{timer}", "\\text{" + Localization.Get("MathExpTimer") + "}");
			AddFunction(++row, "\\text{costVar}", "\\text{" + Localization.Get("MathExpCostVar") + "}");
			AddFunction(++row, "\\text{costUpR}", "\\text{" + Localization.Get("MathExpCostUpR") + "}");
			AddFunction(++row, "\\text{costUpP}", "\\text{" + Localization.Get("MathExpCostUpP") + "}");
			// As with the parameters, the supremacy cost function is shown only after at least one
			// supremacy.
			if (hasSupremacy) {
				AddFunction(++row, "\\text{costUpS}", "\\text{" + Localization.Get("MathExpCostUpS") + "}");
			}
		}

		/// <summary>
		/// The four Add helpers differ only in the target grid; all of them go through
		/// AddRowToGrid.
		/// </summary>
		private void AddConstant(int row, string name, string description) {
			AddRowToGrid(ConstantGrid, row, name, description);
		}

		private void AddParameter(int row, string name, string description) {
			AddRowToGrid(ParameterGrid, row, name, description);
		}

		private void AddOperator(int row, string name, string description) {
			AddRowToGrid(OperatorGrid, row, name, description);
		}

		private void AddFunction(int row, string name, string description) {
			AddRowToGrid(FunctionGrid, row, name, description);
		}

		/// <summary>
		/// Creates two MathView cells from the "ParameterName" and "ParameterDescription"
		/// resources. The `as` cast leaves Style null if a key resolves to something other than a
		/// Style.
		/// </summary>
		private void AddRowToGrid(Grid grid, int row, string name, string description) {
			var nameView = new CSharpMath.Forms.MathView() {
				Style = Resources["ParameterName"] as Style,
				LaTeX = name,
			};
			var descriptionView = new CSharpMath.Forms.MathView() {
				Style = Resources["ParameterDescription"] as Style,
				LaTeX = description,
			};
			grid.Children.Add(nameView, 0, row);
			grid.Children.Add(descriptionView, 0, row);
		}

		/// <summary>
		/// Subscribes each time the popup appears, so the result display refreshes on every tick
		/// while it is shown.
		/// </summary>
		public override void OnAppearing() {
			base.OnAppearing();
			_app.TimeUpdater.TickCompleted += OnTickCompleted;
		}

		/// <summary>
		/// Unsubscribes so a closed popup stops handling ticks; every OnAppearing must be matched
		/// by this call to avoid duplicate handlers.
		/// </summary>
		public override void OnDisappearing() {
			_app.TimeUpdater.TickCompleted -= OnTickCompleted;
			base.OnDisappearing();
		}

		/// <summary>
		/// Writes the edited text into the bundle inside the synchronizer, so the change does not
		/// collide with the game loop.
		/// </summary>
		private void OnMathExpressionCompleted(object sender, EventArgs e) {
			_app.TimeUpdater.SynchronizeWithGameThread(() => _expressionBundle.ExpressionString = MathExpressionEntry.Text);
		}

		/// <summary>
		/// Takes a snapshot of the bundle's result, boolean flag and exception in the tick handler,
		/// then applies it to the view on the main thread.
		/// </summary>
		private void OnTickCompleted() {
			BigNumber result = null;
			bool lastIsBool = false;
			string error = "";
			var bundle = _expressionBundle;
			if (bundle.Expression != null) {
				result = bundle.Expression.LastResult;
				lastIsBool = bundle.Expression.LastIsBool;
			}
			// A BigNumberException is shown as a generic localized message; any other exception
			// shows its own Message.
			if (bundle.Exception != null) {
				if (bundle.Exception is BigNumber.BigNumberException) {
					error = Localization.Get("ExpressionErrorCannotEval");
				}
				else {
					error = bundle.Exception.Message;
				}
			}
			Device.BeginInvokeOnMainThread(() => {
				// An error takes precedence over a result. If there is neither, the result view is
				// hidden.
				if (!string.IsNullOrEmpty(error)) {
					TestExpressionResult.IsVisible = true;
					// The error text is passed through LatexUtils.Escape before it is wrapped in
					// \text, since it is arbitrary text rather than LaTeX.
					TestExpressionResult.LaTeX = "\\text{" + LatexUtils.Escape(error) + "}";
				}
				else if (result != null) {
					TestExpressionResult.IsVisible = true;
					string falseString = "\\text{" + Localization.Get("BooleanFalse") + "}";
					string trueString = "\\text{" + Localization.Get("BooleanTrue") + "}";
					// A boolean result counts as true when it is greater than zero, so 0 shows
					// False and 1 shows True. Numeric results are formatted with
					// ToString(int.MaxValue).
					TestExpressionResult.LaTeX = lastIsBool
					? (result > BigNumber.Zero ? trueString : falseString)
					: result.ToString(int.MaxValue);
				}
				else {
					TestExpressionResult.IsVisible = false;
				}
			});
		}

		/// <summary>
		/// Plays the click sound before popping the popup from the current navigation.
		/// </summary>
		private async void OnCloseClicked(object sender, EventArgs e) {
			AppServices.Instance.Sound.PlayClick();
			await Popup.PopAsync(Navigation);
		}
	}
}
