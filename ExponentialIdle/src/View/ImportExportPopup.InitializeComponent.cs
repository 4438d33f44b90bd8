/*
 * Builds the import/export popup's whole view tree in code instead of from markup. It registers
 * the popup's styles in Resources, then lays out an import row with a hidden text entry, an export
 * button, a separator, a five-row grid of save slots and a close button. The click and touch
 * handlers it wires up are in the other ImportExportPopup file. Sizes and margins given as strings
 * go through OnIdiom with a minimal value-target provider, so each string is converted to the
 * target property's type, as XAML would do.
 */
using CSharpMath.Forms;
using Plugin.LatestVersion;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	public partial class ImportExportPopup : PopupContentView
	{
		/// <summary>
		/// Set only in InitializeComponent: the import controls directly, and the slot controls
		/// through AddSaveRow's out parameters.
		/// </summary>
		private Button ImportButton;
		private Entry ImportEntry;
		private Label SaveLabel1, SaveLabel2, SaveLabel3, SaveLabel4, SaveLabel5;
		private TextView FunctionValue1, FunctionValue2, FunctionValue3, FunctionValue4, FunctionValue5;
		private Button SaveButton1, SaveButton2, SaveButton3, SaveButton4, SaveButton5;

		/// <summary>
		/// Setter.Value is looked up by reflection so OnIdiom can be handed the PropertyInfo of the
		/// setter's Value as its target property, the same pair XAML would supply.
		/// </summary>
		private static readonly PropertyInfo SetterValueProperty = typeof(Setter).GetRuntimeProperty("Value");

		/// <summary>
		/// Resources must be assigned before the AddSaveRow calls, because AddSaveRow looks its
		/// styles up by key in Resources rather than taking the local Style objects.
		/// </summary>
		private void InitializeComponent()
		{
			var latexLabel = new Style(typeof(TextView));
			latexLabel.Setters.Add(new Setter { Property = TextView.TextColorProperty, Value = new DynamicResource("ColorText") });
			latexLabel.Setters.Add(new Setter { Property = TextView.TextAlignmentProperty, Value = CSharpMath.Rendering.FrontEnd.TextAlignment.Center });
			latexLabel.Setters.Add(new Setter { Property = VisualElement.AnchorXProperty, Value = 0.5 });
			latexLabel.Setters.Add(new Setter { Property = VisualElement.AnchorYProperty, Value = 0d });

			var messageLabel = new Style(typeof(TextView)) { BasedOn = latexLabel };
			messageLabel.Setters.Add(new Setter { Property = TextView.FontSizeProperty, Value = AppResource("MathFontSize13") });
			messageLabel.Setters.Add(IdiomSetter(VisualElement.HeightRequestProperty, "40"));
			messageLabel.Setters.Add(IdiomSetter(Xamarin.Forms.View.MarginProperty, "5,0,5,0"));

			var saveLabel = new Style(typeof(TextView)) { BasedOn = latexLabel };
			saveLabel.Setters.Add(new Setter { Property = TextView.FontSizeProperty, Value = AppResource("MathFontSize13") });
			saveLabel.Setters.Add(new Setter { Property = TextView.TextAlignmentProperty, Value = CSharpMath.Rendering.FrontEnd.TextAlignment.Center });

			var saveSlotLabel = new Style(typeof(Label)) { BasedOn = (Style)AppResource("GlobalLabelRegular") };
			saveSlotLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("FontSize16") });
			saveSlotLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
			saveSlotLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });

			var horizontalLine = new Style(typeof(BoxView));
			horizontalLine.Setters.Add(IdiomSetter(VisualElement.HeightRequestProperty, "1"));
			horizontalLine.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorBorder") });

			var button = new Style(typeof(Button)) { BasedOn = (Style)AppResource("GlobalButton") };
			button.Setters.Add(IdiomSetter(Xamarin.Forms.View.MarginProperty, "0,5,0,5"));

			var ellipsisImage = new Style(typeof(Image));
			ellipsisImage.Setters.Add(IdiomSetter(VisualElement.HeightRequestProperty, "28"));
			ellipsisImage.Setters.Add(IdiomSetter(Xamarin.Forms.View.MarginProperty, "5,0,0,0"));
			ellipsisImage.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });

			var entry = new Style(typeof(Entry)) { BasedOn = (Style)AppResource("GlobalEntry") };
			entry.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorMediumBackground") });
			entry.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = new DynamicResource("ColorText") });
			entry.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });

			Resources = new ResourceDictionary
			{
				{ "LatexLabel", latexLabel },
				{ "MessageLabel", messageLabel },
				{ "SaveLabel", saveLabel },
				{ "SaveSlotLabel", saveSlotLabel },
				{ "HorizontalLine", horizontalLine },
				{ "Button", button },
				{ "EllipsisImage", ellipsisImage },
				{ "Entry", entry }
			};

			var root = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

			var importRow = new StackLayout { Orientation = StackOrientation.Horizontal };
			ImportButton = new Button { Style = button, Text = "" };
			ImportButton.Clicked += OnImportClicked;
			importRow.Children.Add(ImportButton);

			var textFieldImage = new Image { Source = ImageSource.FromFile("textfield.png"), Style = ellipsisImage };
			var touchEffect = new TouchEffect { Capture = true };
			touchEffect.TouchAction += OnImportTextFieldTapped;
			textFieldImage.Effects.Add(touchEffect);
			importRow.Children.Add(textFieldImage);
			root.Children.Add(importRow);

			ImportEntry = new Entry { Style = entry, IsVisible = false };
			root.Children.Add(ImportEntry);

			var exportButton = new Button { Style = button, Text = (string)AppResource("ImpExpPopupExpClip") };
			exportButton.Clicked += OnExportClicked;
			root.Children.Add(exportButton);

			root.Children.Add(new BoxView { Style = horizontalLine });

			var saveGrid = new Grid { FlowDirection = (FlowDirection)AppResource("XamFlowDirection") };
			for (int row = 0; row < 5; row++)
			{
				saveGrid.RowDefinitions.Add(IdiomRow("48"));
			}
			saveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
			saveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
			saveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

			AddSaveRow(saveGrid, 0, OnSave1Selected, out SaveLabel1, out FunctionValue1, out SaveButton1);
			AddSaveRow(saveGrid, 1, OnSave2Selected, out SaveLabel2, out FunctionValue2, out SaveButton2);
			AddSaveRow(saveGrid, 2, OnSave3Selected, out SaveLabel3, out FunctionValue3, out SaveButton3);
			AddSaveRow(saveGrid, 3, OnSave4Selected, out SaveLabel4, out FunctionValue4, out SaveButton4);
			AddSaveRow(saveGrid, 4, OnSave5Selected, out SaveLabel5, out FunctionValue5, out SaveButton5);
			root.Children.Add(saveGrid);

			var closeButton = new Button { Style = button, Text = (string)AppResource("ImpExpPopupClose") };
			closeButton.Clicked += OnCloseClicked;
			root.Children.Add(closeButton);

			Content = root;
		}

		/// <summary>
		/// Fills one grid row: the slot label goes in column 0, the value in column 1 and the
		/// select button in column 2, matching the 30/35/35 star widths. For example, row 2 puts
		/// SaveButton3 at (2,2).
		/// </summary>
		private void AddSaveRow(Grid grid, int row, EventHandler selected, out Label slotLabel, out TextView functionValue, out Button selectButton)
		{
			slotLabel = new Label { Style = (Style)Resources["SaveSlotLabel"] };
			Grid.SetRow(slotLabel, row);
			Grid.SetColumn(slotLabel, 0);
			grid.Children.Add(slotLabel);

			// Every slot starts showing the same placeholder formula until the real stored value
			// is set.
			functionValue = new TextView { Style = (Style)Resources["SaveLabel"], LaTeX = "\\$1" };
			Grid.SetRow(functionValue, row);
			Grid.SetColumn(functionValue, 1);
			grid.Children.Add(functionValue);

			selectButton = new Button { Style = (Style)Resources["Button"], Text = (string)AppResource("ImpExpPopupSelect") };
			selectButton.Clicked += selected;
			Grid.SetRow(selectButton, row);
			Grid.SetColumn(selectButton, 2);
			grid.Children.Add(selectButton);
		}

		/// <summary>
		/// The setter is created first so it can serve as OnIdiom's target object, with its Value
		/// property as the target.
		/// </summary>
		private static Setter IdiomSetter(BindableProperty property, string value)
		{
			var setter = new Setter { Property = property };
			setter.Value = ProvideIdiom(value, setter, SetterValueProperty);
			return setter;
		}

		private static RowDefinition IdiomRow(string value)
		{
			var row = new RowDefinition();
			row.Height = (GridLength)ProvideIdiom(value, row, RowDefinition.HeightProperty);
			return row;
		}

		/// <summary>
		/// OnIdiom needs an IProvideValueTarget to learn the target property's type and convert the
		/// string, e.g. "5,0,5,0" to a Thickness or "48" to a GridLength.
		/// </summary>
		private static object ProvideIdiom(string value, object targetObject, object targetProperty)
		{
			var idiom = new OnIdiom { Value = value };
			return ((IMarkupExtension)idiom).ProvideValue(new ValueTargetProvider(targetObject, targetProperty));
		}

		/// <summary>
		/// A missing key is not an error here: TryGetValue leaves the result null, so casts on the
		/// result yield null or throw for value types.
		/// </summary>
		private static object AppResource(string key)
		{
			object value;
			Application.Current.Resources.TryGetValue(key, out value);
			return value;
		}

		/// <summary>
		/// Supplies just enough of the XAML service context for OnIdiom to resolve one value.
		/// </summary>
		private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
		{
			public ValueTargetProvider(object targetObject, object targetProperty)
			{
				TargetObject = targetObject;
				TargetProperty = targetProperty;
			}

			public object TargetObject { get; }

			public object TargetProperty { get; }

			public object GetService(Type serviceType)
			{
				// Only IProvideValueTarget is served; any other service request gets null.
				return serviceType == typeof(IProvideValueTarget) ? this : null;
			}
		}
	}
}
