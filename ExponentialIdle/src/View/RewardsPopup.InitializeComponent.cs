/*
 * Builds the rewards popup's view tree in code. It first creates a resource dictionary of label,
 * button, spinner, divider and lock-image styles. It then stacks the labels, the watch-ad button
 * with its spinner, the remove-ads toggle, the restore button and three minigame buttons, each
 * with a lock image on top. Text and base styles are looked up by key in the application's
 * resources, and sizes given as OnIdiom strings are turned into typed values through a small
 * service provider. Click handlers are wired to methods in the other half of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Collections;
using System.Collections.Generic;
using Plugin.InAppBilling;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ExponentialIdle.View
{
    public partial class RewardsPopup : PopupContentView
    {
        /// <summary>
        /// Assigned only in InitializeComponent, so it must run before any method that shows, hides
        /// or retexts these controls.
        /// </summary>
        private Label WatchAdLabel;
        private Label TimeLabel;
        private Label MaxRewardLabel;
        private Grid WatchAdButtonLayout;
        private Button WatchAdButton;
        private ActivityIndicator WaitingAdIndicator;
        private ToggleControl RemoveAdsToggle;
        private Button RestorePurchasesButton;
        private Image FifteenLock;
        private Image TorusLock;
        private Image ArrowLock;

        /// <summary>
        /// This is passed as the target property so OnIdiom resolves its value for Setter.Value,
        /// the same way XAML would.
        /// </summary>
        private static readonly PropertyInfo SetterValueProperty = typeof(Setter).GetProperty("Value");

        /// <summary>
        /// Resources is set before and after the styles are added, and both times it is the same
        /// dictionary instance.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var messageLabelStyle = new Style(typeof(Label))
            {
                BasedOn = (Style)GetAppResource("GlobalLabelRegular")
            };
            messageLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("ColorText") });
            messageLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetAppResource("FontSize18") });
            messageLabelStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            messageLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("MessageLabel", messageLabelStyle);

            var timeLabelStyle = new Style(typeof(Label)) { BasedOn = messageLabelStyle };
            timeLabelStyle.Setters.Add(CreateIdiomSetter(VisualElement.HeightRequestProperty, new OnIdiom { Value = "32" }));
            timeLabelStyle.Setters.Add(CreateIdiomSetter(Xamarin.Forms.View.MarginProperty, new OnIdiom { Value = "0,10,0,10" }));
            resources.Add("TimeLabel", timeLabelStyle);

            var minigameLabelStyle = new Style(typeof(Label)) { BasedOn = messageLabelStyle };
            minigameLabelStyle.Setters.Add(CreateIdiomSetter(Xamarin.Forms.View.MarginProperty, new OnIdiom { Value = "0,10,0,10" }));
            resources.Add("MinigameLabel", minigameLabelStyle);

            var waitingAdIndicatorStyle = new Style(typeof(ActivityIndicator));
            waitingAdIndicatorStyle.Setters.Add(new Setter { Property = ActivityIndicator.IsRunningProperty, Value = true });
            waitingAdIndicatorStyle.Setters.Add(new Setter { Property = ActivityIndicator.ColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("ColorText") });
            waitingAdIndicatorStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            waitingAdIndicatorStyle.Setters.Add(CreateIdiomSetter(VisualElement.ScaleProperty, new OnIdiom
            {
                Value = "1",
                Offset = Device.RuntimePlatform == Device.Android ? -1d : 0d
            }));
            waitingAdIndicatorStyle.Setters.Add(CreateIdiomSetter(Xamarin.Forms.View.MarginProperty, new OnIdiom { Value = "15,0,0,0" }));
            resources.Add("WaitingAdIndicator", waitingAdIndicatorStyle);

            var buttonStyle = new Style(typeof(Button))
            {
                BasedOn = (Style)GetAppResource("GlobalButton")
            };
            buttonStyle.Setters.Add(new Setter { Property = RelativeLayout.WidthConstraintProperty, Value = Constraint.RelativeToParent(parent => parent.Width) });
            resources.Add("Button", buttonStyle);

            var restorePurchasesButtonStyle = new Style(typeof(Button)) { BasedOn = buttonStyle };
            restorePurchasesButtonStyle.Setters.Add(CreateIdiomSetter(VisualElement.HeightRequestProperty, new OnIdiom { Value = "32" }));
            restorePurchasesButtonStyle.Setters.Add(CreateIdiomSetter(VisualElement.MinimumHeightRequestProperty, new OnIdiom { Value = "32" }));
            resources.Add("RestorePurchasesButton", restorePurchasesButtonStyle);

            var horizontalLineStyle = new Style(typeof(BoxView));
            horizontalLineStyle.Setters.Add(CreateIdiomSetter(VisualElement.HeightRequestProperty, new OnIdiom { Value = "1" }));
            horizontalLineStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("ColorBorder") });
            resources.Add("HorizontalLine", horizontalLineStyle);

            var minigameButtonLayoutStyle = new Style(typeof(RelativeLayout));
            minigameButtonLayoutStyle.Setters.Add(CreateIdiomSetter(VisualElement.HeightRequestProperty, new OnIdiom { Value = "48" }));
            minigameButtonLayoutStyle.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(0d) });
            resources.Add("MinigameButtonLayout", minigameButtonLayoutStyle);

            var lockImageStyle = new Style(typeof(Image));
            lockImageStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("lock.png") });
            lockImageStyle.Setters.Add(CreateIdiomSetter(VisualElement.WidthRequestProperty, new OnIdiom { Value = "24" }));
            lockImageStyle.Setters.Add(CreateIdiomSetter(VisualElement.TranslationXProperty, new OnIdiom { Value = "12" }));
            lockImageStyle.Setters.Add(CreateIdiomSetter(VisualElement.TranslationYProperty, new OnIdiom { Value = "12" }));
            resources.Add("LockImage", lockImageStyle);

            Resources = resources;

            var stackLayout = new StackLayout();

            WatchAdLabel = new Label { StyleId = "WatchAdLabel", Style = messageLabelStyle };
            stackLayout.Children.Add(WatchAdLabel);

            TimeLabel = new Label { StyleId = "TimeLabel", Style = timeLabelStyle, Text = "00:00:00" };
            stackLayout.Children.Add(TimeLabel);

            MaxRewardLabel = new Label
            {
                StyleId = "MaxRewardLabel",
                Style = messageLabelStyle,
                Text = (string)GetAppResource("RewardsPopupCannot"),
                IsVisible = false
            };
            stackLayout.Children.Add(MaxRewardLabel);

            WatchAdButtonLayout = new Grid { StyleId = "WatchAdButtonLayout" };
            WatchAdButton = new Button
            {
                StyleId = "WatchAdButton",
                Style = buttonStyle,
                Text = (string)GetAppResource("RewardsPopupWatchButton")
            };
            WatchAdButton.Clicked += OnWatchAdClicked;
            WatchAdButtonLayout.Children.Add(WatchAdButton);
            WaitingAdIndicator = new ActivityIndicator
            {
                StyleId = "WaitingAdIndicator",
                Style = waitingAdIndicatorStyle,
                IsRunning = true
            };
            WatchAdButtonLayout.Children.Add(WaitingAdIndicator);
            stackLayout.Children.Add(WatchAdButtonLayout);

            RemoveAdsToggle = new ToggleControl { StyleId = "RemoveAdsToggle" };
            RemoveAdsToggle.HeightRequest = (double)ProvideIdiomValue(new OnIdiom { Value = "48" }, RemoveAdsToggle, VisualElement.HeightRequestProperty);
            stackLayout.Children.Add(RemoveAdsToggle);

            RestorePurchasesButton = new Button
            {
                StyleId = "RestorePurchasesButton",
                Style = restorePurchasesButtonStyle,
                Text = (string)GetAppResource("RewardsPopupRestoreButton")
            };
            RestorePurchasesButton.Clicked += OnRestorePurchasesClicked;
            stackLayout.Children.Add(RestorePurchasesButton);

            stackLayout.Children.Add(new BoxView { Style = horizontalLineStyle });

            stackLayout.Children.Add(new Label
            {
                Style = minigameLabelStyle,
                Text = (string)GetAppResource("RewardsPopupPlayGames")
            });

            var fifteenLayout = new RelativeLayout { Style = minigameButtonLayoutStyle };
            var fifteenButton = new Button { Style = buttonStyle, Text = (string)GetAppResource("RewardsPopupPlay15") };
            fifteenButton.Clicked += OnPlayFifteenClicked;
            ((ICollection<Xamarin.Forms.View>)fifteenLayout.Children).Add(fifteenButton);
            FifteenLock = new Image { StyleId = "FifteenLock", Style = lockImageStyle };
            ((ICollection<Xamarin.Forms.View>)fifteenLayout.Children).Add(FifteenLock);
            stackLayout.Children.Add(fifteenLayout);

            var torusLayout = new RelativeLayout { Style = minigameButtonLayoutStyle };
            var torusButton = new Button { Style = buttonStyle, Text = (string)GetAppResource("RewardsPopupPlayTorus") };
            torusButton.Clicked += OnPlayTorusClicked;
            ((ICollection<Xamarin.Forms.View>)torusLayout.Children).Add(torusButton);
            TorusLock = new Image { StyleId = "TorusLock", Style = lockImageStyle };
            ((ICollection<Xamarin.Forms.View>)torusLayout.Children).Add(TorusLock);
            stackLayout.Children.Add(torusLayout);

            var arrowLayout = new RelativeLayout { Style = minigameButtonLayoutStyle };
            var arrowButton = new Button { Style = buttonStyle, Text = (string)GetAppResource("RewardsPopupPlayArrow") };
            arrowButton.Clicked += OnPlayArrowClicked;
            ((ICollection<Xamarin.Forms.View>)arrowLayout.Children).Add(arrowButton);
            ArrowLock = new Image { StyleId = "ArrowLock", Style = lockImageStyle };
            ((ICollection<Xamarin.Forms.View>)arrowLayout.Children).Add(ArrowLock);
            stackLayout.Children.Add(arrowLayout);

            Content = stackLayout;
        }

        private static object GetAppResource(string key)
        {
            // A missing key gives null, so a string cast gives null text and a Style cast gives no
            // BasedOn.
            return Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Lets a Style setter carry an OnIdiom value such as "32", turned into the type of
        /// Setter.Value.
        /// </summary>
        private static Setter CreateIdiomSetter(BindableProperty property, OnIdiom idiom)
        {
            var setter = new Setter { Property = property };
            // The setter itself is the target object, so the idiom value is provided for
            // Setter.Value rather than for the styled control.
            setter.Value = ProvideIdiomValue(idiom, setter, SetterValueProperty);
            return setter;
        }

        private static object ProvideIdiomValue(OnIdiom idiom, object targetObject, object targetProperty)
        {
            // OnIdiom asks the provider for IProvideValueTarget to learn the property type it must
            // convert to.
            return ((IMarkupExtension)idiom).ProvideValue(new ValueTargetProvider(targetObject, targetProperty));
        }

        /// <summary>
        /// Supplies the target object and property that a markup extension reads through
        /// IProvideValueTarget.
        /// </summary>
        private class ValueTargetProvider : IServiceProvider, IProvideValueTarget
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
                // Only IProvideValueTarget is answered; any other service request gets null.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
