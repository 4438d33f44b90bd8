/*
 * Builds in code the visual tree for one row of the theory list: a tappable styled frame and,
 * beside it, a faded settings icon. The frame holds a star image and a two-row grid of name, tau
 * and completion labels. Every label, visibility flag and tap command is bound by property name,
 * so the row shows data only once its binding context supplies Name, TauValue, CompletionValue,
 * IsOfficial, TheoryTapped and TheorySettingsTapped. Styles are looked up as dynamic resources,
 * and three sizes come from strings passed through ProvideIdiomValue.
 */
using CSharpMath.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace ExponentialIdle.View
{
    /// <summary>
    /// One entry of the custom theory list in CustomTheorySelectorPopup, bound to a
    /// CustomTheoryViewModel.
    /// </summary>
    public class TheoryView : ContentView
    {
        public TheoryView()
        {
            Content = CreateTheoryView();
        }

        private static Xamarin.Forms.View CreateTheoryView()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var theoryFrame = new Frame();
            // A dynamic resource stays linked to the "TheoryFrame" key, so replacing that resource
            // later restyles every row.
            theoryFrame.SetDynamicResource(VisualElement.StyleProperty, "TheoryFrame");
            var theoryTap = new TapGestureRecognizer();
            // The command comes from the row's binding context and no CommandParameter is set, so
            // a tap anywhere on the frame runs TheoryTapped without arguments.
            theoryTap.SetBinding(TapGestureRecognizer.CommandProperty, "TheoryTapped");
            theoryFrame.GestureRecognizers.Add(theoryTap);

            // The star and the info grid share this grid's single default cell, so the star
            // overlays the start edge of the labels.
            var frameGrid = new Grid();

            var officialStar = new Image
            {
                Source = "star_full.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            officialStar.HeightRequest = (double)ProvideIdiomValue("24", officialStar, VisualElement.HeightRequestProperty);
            officialStar.Margin = (Thickness)ProvideIdiomValue("10,0,0,0", officialStar, Xamarin.Forms.View.MarginProperty);
            officialStar.SetBinding(VisualElement.IsVisibleProperty, "IsOfficial");
            frameGrid.Children.Add(officialStar);

            var infoGrid = new Grid();
            // Two rows of 25 units: the title goes in row 0, and the tau and completion values sit
            // side by side in row 1.
            infoGrid.RowDefinitions = (RowDefinitionCollection)ProvideIdiomValue("25,25", infoGrid, Grid.RowDefinitionsProperty);
            infoGrid.RowSpacing = 0d;

            var titleLabel = new Label();
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "TheoryTitle");
            titleLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(titleLabel, 0);
            infoGrid.Children.Add(titleLabel);

            var valuesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0d
            };
            Grid.SetRow(valuesLayout, 1);

            var tauLabel = new Label();
            tauLabel.SetDynamicResource(VisualElement.StyleProperty, "TheoryTauValue");
            tauLabel.SetBinding(Label.TextProperty, "TauValue");
            valuesLayout.Children.Add(tauLabel);

            var completionLabel = new Label();
            completionLabel.SetDynamicResource(VisualElement.StyleProperty, "TheoryCompletionValue");
            completionLabel.SetBinding(Label.TextProperty, "CompletionValue");
            valuesLayout.Children.Add(completionLabel);

            infoGrid.Children.Add(valuesLayout);
            frameGrid.Children.Add(infoGrid);

            theoryFrame.Content = frameGrid;
            layout.Children.Add(theoryFrame);

            // The height here is a fixed 32 and does not go through ProvideIdiomValue.
            var settingsImage = new Image
            {
                Source = "settings.png",
                HeightRequest = 32d,
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0.5
            };
            var settingsTap = new TapGestureRecognizer();
            settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "TheorySettingsTapped");
            settingsImage.GestureRecognizers.Add(settingsTap);
            layout.Children.Add(settingsImage);

            return layout;
        }

        /// <summary>
        /// Runs the OnIdiom markup extension outside XAML, giving it a service provider whose value
        /// target reports this element and property. The string is handed over as Value, and
        /// whatever comes back is returned as object. Callers cast the result to the property's
        /// type, such as "24" to double for HeightRequest, so a result of another type throws
        /// InvalidCastException.
        /// </summary>
        private static object ProvideIdiomValue(string value, BindableObject target, BindableProperty property)
        {
            var serviceProvider = new XamlServiceProvider();
            // The target goes in a one-element array as the object chain, and an empty NameScope
            // is supplied.
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target }, property, new NameScope()));
            return ((IMarkupExtension)new OnIdiom { Value = value }).ProvideValue(serviceProvider);
        }
    }
}
