/*
 * Builds the settings popup's layout in code. InitializeComponent first fills a page-local
 * resource dictionary with styles, then lays out a toggle grid, a grid of menu buttons and rows of
 * tappable link labels, with styled horizontal lines between them. Helpers look up styles and text
 * by key, checking page resources before application ones, and turn per-idiom strings into typed
 * row definitions and margins. Button clicks and label taps are wired to the On…Clicked handlers.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Plugin.InAppBilling;

namespace ExponentialIdle.View
{
    public partial class SettingsPopup : PopupContentView
    {
        private ToggleControl ThemeToggle, GraphQualityToggle, AccelerationPlacementToggle, OfflineProgressToggle;
        /// <summary>
        /// Row 2 of the toggle grid holds overlapping controls, and IsVisible decides which show.
        /// On a phone, SoundToggle and MusicToggle fill columns 0 and 1. Otherwise the audio
        /// sub-grid with SoundToggleT and MusicToggleT takes column 0 and UISizeToggle takes column
        /// 1.
        /// </summary>
        private ToggleControl SoundToggleT, MusicToggleT, SoundToggle, MusicToggle, UISizeToggle;
        /// <summary>
        /// These two are the only menu buttons stored in fields; the other buttons are created and
        /// added without keeping a reference.
        /// </summary>
        private Button SignInButton, BetaToolsButton;

        /// <summary>
        /// Resources is assigned before any lookup because FindStaticResource checks this
        /// dictionary first. Each style must be added before a control fetches it, while FontSize14
        /// and GlobalButton are resolved from application resources.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var buttonGridStyle = new Style(typeof(Grid));
            buttonGridStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            buttonGridStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(0d) });
            resources.Add("ButtonGrid", buttonGridStyle);

            var horizontalLineStyle = new Style(typeof(BoxView));
            var lineHeightSetter = new Setter { Property = VisualElement.HeightRequestProperty };
            lineHeightSetter.Value = ProvideIdiomValue("1", lineHeightSetter, typeof(Setter).GetRuntimeProperty("Value"));
            horizontalLineStyle.Setters.Add(lineHeightSetter);
            horizontalLineStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("ColorBorder") });
            resources.Add("HorizontalLine", horizontalLineStyle);

            var clickableLabelLayoutStyle = new Style(typeof(StackLayout));
            clickableLabelLayoutStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) });
            clickableLabelLayoutStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            resources.Add("ClickableLabelLayout", clickableLabelLayoutStyle);

            var clickableLabelStyle = new Style(typeof(Label));
            clickableLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("ColorText") });
            clickableLabelStyle.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Underline });
            clickableLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindStaticResource("FontSize14") });
            clickableLabelStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            clickableLabelStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand });
            clickableLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            clickableLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start });
            resources.Add("ClickableLabel", clickableLabelStyle);

            var root = new StackLayout();

            // Toggles
            var toggleGrid = new Grid();
            toggleGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            };
            toggleGrid.RowDefinitions = (RowDefinitionCollection)ProvideIdiomValue("48,48,48", toggleGrid, Grid.RowDefinitionsProperty);

            ThemeToggle = new ToggleControl();
            AddToGrid(toggleGrid, ThemeToggle, 0, 0);
            GraphQualityToggle = new ToggleControl();
            AddToGrid(toggleGrid, GraphQualityToggle, 0, 1);
            AccelerationPlacementToggle = new ToggleControl();
            AddToGrid(toggleGrid, AccelerationPlacementToggle, 1, 0);
            OfflineProgressToggle = new ToggleControl();
            AddToGrid(toggleGrid, OfflineProgressToggle, 1, 1);

            var audioGrid = new Grid();
            audioGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            };
            audioGrid.IsVisible = Device.Idiom != TargetIdiom.Phone;
            SoundToggleT = new ToggleControl();
            Grid.SetColumn(SoundToggleT, 0);
            audioGrid.Children.Add(SoundToggleT);
            MusicToggleT = new ToggleControl();
            Grid.SetColumn(MusicToggleT, 1);
            audioGrid.Children.Add(MusicToggleT);
            AddToGrid(toggleGrid, audioGrid, 2, 0);

            SoundToggle = new ToggleControl();
            SoundToggle.IsVisible = Device.Idiom == TargetIdiom.Phone;
            AddToGrid(toggleGrid, SoundToggle, 2, 0);
            MusicToggle = new ToggleControl();
            MusicToggle.IsVisible = Device.Idiom == TargetIdiom.Phone;
            AddToGrid(toggleGrid, MusicToggle, 2, 1);
            UISizeToggle = new ToggleControl();
            UISizeToggle.IsVisible = Device.Idiom != TargetIdiom.Phone;
            AddToGrid(toggleGrid, UISizeToggle, 2, 1);

            root.Children.Add(toggleGrid);

            var topLine = new BoxView();
            topLine.Style = (Style)FindStaticResource("HorizontalLine");
            topLine.Margin = (Thickness)ProvideIdiomValue("0,5,0,5", topLine, Xamarin.Forms.View.MarginProperty);
            root.Children.Add(topLine);

            // Menu buttons
            var buttonGrid = new Grid();
            buttonGrid.Style = (Style)FindStaticResource("ButtonGrid");
            buttonGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };
            buttonGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
            };

            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupStatsB", OnStatisticsClicked), 0, 0);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupStoryB", OnStoryChaptersClicked), 0, 1);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupInstrB", OnInstructionsClicked), 1, 0);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupLeader", OnLeaderboardClicked), 1, 1);
            SignInButton = CreateMenuButton("SettingsPopupSignInB", OnSignInClicked);
            AddToGrid(buttonGrid, SignInButton, 2, 1);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupWhatsNewB", OnWhatsNewClicked), 2, 0);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupImpExpB", OnImportExportClicked), 3, 0);
            AddToGrid(buttonGrid, CreateMenuButton("SettingsPopupReset", OnResetAllClicked), 3, 1);

            BetaToolsButton = new Button();
            BetaToolsButton.Style = (Style)FindStaticResource("GlobalButton");
            BetaToolsButton.Text = "Beta Testing Tools";
            BetaToolsButton.Clicked += OnBetaTestingToolsClicked;
            Grid.SetColumnSpan(BetaToolsButton, 2);
            AddToGrid(buttonGrid, BetaToolsButton, 4, 0);

            root.Children.Add(buttonGrid);

            var bottomLine = new BoxView();
            bottomLine.Style = (Style)FindStaticResource("HorizontalLine");
            root.Children.Add(bottomLine);

            // Links
            var policyGrid = new Grid();
            policyGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Star }
            };
            policyGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
            };
            policyGrid.Children.Add(CreateLinkLayout("SettingsPopupPrivacyB", OnPrivacyPolicyClicked, 0));
            policyGrid.Children.Add(CreateLinkLayout("SettingsPopupDiscordB", OnJoinDiscordClicked, 1));
            root.Children.Add(policyGrid);

            var communityGrid = new Grid();
            communityGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) }
            };
            communityGrid.Margin = (Thickness)ProvideIdiomValue("0,10,0,0", communityGrid, Xamarin.Forms.View.MarginProperty);
            communityGrid.Children.Add(CreateLinkLayout("SettingsPopupWikiB", OnWikiClicked, 0));
            communityGrid.Children.Add(CreateLinkLayout("SettingsPopupRedditB", OnRedditClicked, 1));
            root.Children.Add(communityGrid);

            var supportGrid = new Grid();
            supportGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };
            supportGrid.Margin = (Thickness)ProvideIdiomValue("0,10,0,0", supportGrid, Xamarin.Forms.View.MarginProperty);
            supportGrid.Children.Add(CreateLinkLayout("SettingsPopupDonate", OnDonateClicked, 0));
            supportGrid.Children.Add(CreateLinkLayout("SettingsPopupRateB", OnRateClicked, 1));
            root.Children.Add(supportGrid);

            Content = root;
        }

        /// <summary>
        /// Row and column are attached properties, so they can be set before the child is added.
        /// </summary>
        private static void AddToGrid(Grid grid, Xamarin.Forms.View child, int row, int column)
        {
            Grid.SetRow(child, row);
            Grid.SetColumn(child, column);
            grid.Children.Add(child);
        }

        /// <summary>
        /// The button text is fetched as a resource by key and cast to string, so every key passed
        /// here must map to a string.
        /// </summary>
        private Button CreateMenuButton(string textKey, EventHandler onClicked)
        {
            var button = new Button();
            button.Style = (Style)FindStaticResource("GlobalButton");
            button.Text = (string)FindStaticResource(textKey);
            button.Clicked += onClicked;
            return button;
        }

        /// <summary>
        /// The tap is attached to the label, not the layout, so only the label text responds.
        /// </summary>
        private StackLayout CreateLinkLayout(string textKey, EventHandler onTapped, int column)
        {
            var layout = new StackLayout();
            layout.Style = (Style)FindStaticResource("ClickableLabelLayout");
            Grid.SetColumn(layout, column);

            var label = new Label();
            label.Style = (Style)FindStaticResource("ClickableLabel");
            label.Text = (string)FindStaticResource(textKey);

            var tap = new TapGestureRecognizer();
            tap.Tapped += onTapped;
            label.GestureRecognizers.Add(tap);

            layout.Children.Add(label);
            return layout;
        }

        /// <summary>
        /// Page-local styles added in InitializeComponent take precedence; otherwise the key must
        /// exist in the application resources, and a missing key throws from the dictionary
        /// indexer.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the value through an OnIdiom markup extension so a per-idiom string such as
        /// "48,48,48" or "0,5,0,5" is converted for the target property's type; callers cast the
        /// result, so the target must match what the string converts to.
        /// </summary>
        private static object ProvideIdiomValue(string value, object targetObject, object targetProperty)
        {
            var idiom = new OnIdiom();
            idiom.Value = value;
            // The provider passed here reports the target object and property, which gives the
            // extension the type to convert the string into.
            return ((IMarkupExtension)idiom).ProvideValue(new ValueTargetProvider(targetObject, targetProperty));
        }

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
                // Only IProvideValueTarget is served; any other service request returns null, so
                // the markup extension gets nothing else from this provider.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
