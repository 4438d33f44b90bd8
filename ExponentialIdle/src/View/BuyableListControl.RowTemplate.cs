/*
 * Builds, in code, the view for one row of a buyable list and ties each control to view-model
 * properties by binding name, so the template serves any row whose binding context has those
 * names. The row is a two-column grid. The checkbox and refund image share the first column, whose
 * width comes from the bound CheckBoxWidth. The buy frame, holding the description, level and
 * cost, fills the second column. Styles are found through FindStyle, which checks the resources of
 * the elements in parentValues before the application's resources.
 */
using Xamarin.Forms;

using CSharpMath.Forms;

namespace ExponentialIdle.View {
	public partial class BuyableList : ContentView {
		private sealed partial class RowTemplate {
			/// <summary>
			/// Must be non-null when LoadDataTemplate runs, or attaching the buy touch handler
			/// throws.
			/// </summary>
			internal BuyableList root;
			/// <summary>
			/// FindStyle searches these in order; the array may be null, and entries that are not
			/// VisualElements are skipped.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate () {
				var grid = new Grid ();
				grid.Style = FindStyle ("BuyableGrid");

				var checkBoxColumn = new ColumnDefinition ();
				checkBoxColumn.SetBinding (ColumnDefinition.WidthProperty, new Binding ("CheckBoxWidth"));
				grid.ColumnDefinitions.Add (checkBoxColumn);
				// The 100-star column takes all the width left after the checkbox column.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star) });

				var toggle = new CheckBox ();
				toggle.Style = FindStyle ("BuyableCheckBox");
				toggle.SetBinding (CheckBox.IsCheckedProperty, new Binding ("IsActive"));
				toggle.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsToggleVisible"));
				toggle.SetBinding (TouchEffect.ReleasedCommandProperty, new Binding ("RequestToggleActiveCommand"));
				toggle.SetBinding (TouchEffect.LongPressCommandProperty, new Binding ("RequestToggleAllActiveCommand"));
				toggle.SetValue (Grid.ColumnProperty, 0);
				toggle.Effects.Add (new TouchEffect ());
				grid.Children.Add (toggle);

				// No column is set, so the image sits in column 0 with the toggle; their bound
				// visibility decides which one shows.
				var refund = new Image ();
				refund.SetBinding (Image.SourceProperty, new Binding ("RefundImage", BindingMode.OneWay));
				refund.Style = FindStyle ("RefundImage");
				refund.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsRefundVisible"));
				refund.SetBinding (VisualElement.OpacityProperty, new Binding ("RefundOpacity"));
				refund.SetBinding (TouchEffect.ReleasedCommandProperty, new Binding ("RequestRefundActiveCommand"));
				refund.Effects.Add (new TouchEffect ());
				grid.Children.Add (refund);

				var frame = new Frame ();
				frame.Style = FindStyle ("BuyableFrame");
				frame.SetBinding (VisualElement.IsEnabledProperty, new Binding ("IsAffordable"));
				frame.SetBinding (TouchEffect.ReleasedCommandProperty, new Binding ("RequestBuyCommand"));
				frame.SetValue (Grid.ColumnProperty, 1);

				// EnterActions run only when IsAffordable changes into the matching value, so
				// these two triggers switch the buy animation on and off as affordability flips.
				var affordableTrigger = new DataTrigger (typeof (Frame)) {
					Binding = new Binding ("IsAffordable"),
					Value = "True"
				};
				affordableTrigger.EnterActions.Add (new BuyableAnimationTrigger { Action = BuyableAnimationTrigger.AnimationAction.On });
				frame.Triggers.Add (affordableTrigger);

				var unaffordableTrigger = new DataTrigger (typeof (Frame)) {
					Binding = new Binding ("IsAffordable"),
					Value = "False"
				};
				unaffordableTrigger.EnterActions.Add (new BuyableAnimationTrigger { Action = BuyableAnimationTrigger.AnimationAction.Off });
				frame.Triggers.Add (unaffordableTrigger);

				// Besides the bound command, touches also reach the owning list's OnBuyableClicked
				// handler.
				var buyTouch = new TouchEffect ();
				buyTouch.TouchAction += root.OnBuyableClicked;
				frame.Effects.Add (buyTouch);

				var content = new Grid ();

				var description = new TextView ();
				description.Style = FindStyle ("BuyableDescription");
				// The description follows the view model, so holding info shows each row's info
				// text in its place.
				description.SetBinding (BaseView<CSharpMath.SkiaSharp.TextPainter, CSharpMath.Rendering.Text.TextAtom>.LaTeXProperty, new Binding ("Description"));
				description.SetBinding (BaseView<CSharpMath.SkiaSharp.TextPainter, CSharpMath.Rendering.Text.TextAtom>.FontSizeProperty, new Binding ("DescriptionFontSize"));
				content.Children.Add (description);

				var level = new Label ();
				level.Style = FindStyle ("BuyableLevel");
				level.SetBinding (Label.TextProperty, new Binding ("LevelText"));
				content.Children.Add (level);

				var cost = new Label ();
				cost.Style = FindStyle ("BuyableCost");
				cost.SetBinding (Label.TextProperty, new Binding ("Cost"));
				cost.SetBinding (Label.FontFamilyProperty, new Binding ("CostFontFamily"));
				content.Children.Add (cost);

				frame.Content = content;
				grid.Children.Add (frame);

				// Added after the frame in the same column, so it is drawn over the frame when
				// visible.
				var deactivatedBox = new BoxView ();
				deactivatedBox.Style = FindStyle ("DeactivatedBuyableBox");
				deactivatedBox.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsBoxVisible"));
				deactivatedBox.SetValue (Grid.ColumnProperty, 1);
				grid.Children.Add (deactivatedBox);

				return grid;
			}

			/// <summary>
			/// The first matching key wins, so a style in an earlier parent entry overrides the
			/// application's; the found value is cast to Style without a check.
			/// </summary>
			private Style FindStyle (string key) {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var style))
							return (Style) style;
					}
				}
				// Used only when no parent entry holds the key.
				return (Style) Application.Current.Resources[key];
			}
		}
	}
}
