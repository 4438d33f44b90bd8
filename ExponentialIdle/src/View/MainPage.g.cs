#pragma warning disable 1591

namespace ExponentialIdle.View {
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Internals;
    
    
    public partial class MainPage : global::Xamarin.Forms.ContentPage {
        
        private global::ExponentialIdle.View.SummaryBar SummaryBar;
        private global::ExponentialIdle.View.EquationPanel EquationPanel;
        private global::ExponentialIdle.View.StudentsPanel StudentsPanel;
        private global::ExponentialIdle.View.TheoryPanel TheoryPanel;
        private global::ExponentialIdle.View.CustomTheoryPanel CustomTheoryPanel;
        private global::ExponentialIdle.View.NavigationBar NavigationBar;
        private global::Xamarin.Forms.StackLayout TriggerOverlay;
        private global::Xamarin.Forms.Frame TriggerFrame;
        private global::Xamarin.Forms.Label TriggerLabel;
        private global::Xamarin.Forms.StackLayout InfinityOverlay;
        private global::Xamarin.Forms.Frame InfinityFrame;
        private global::Xamarin.Forms.Label InfinityReachedTitle;
        private global::Xamarin.Forms.Label InfinityReachedMessage;
        private global::Xamarin.Forms.StackLayout AchievementOverlay;
        private global::Xamarin.Forms.Label AchievementTitle;
        private global::Xamarin.Forms.Label AchievementOverlayName;
        private global::Xamarin.Forms.Label AchievementOverlayStars;
        private global::Xamarin.Forms.StackLayout StoryOverlay;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            var resources = new ResourceDictionary();

            var mainLayoutStyle = new Style(typeof(Grid)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorLightBackground") },
                    new Setter { Property = Grid.RowSpacingProperty, Value = 0d }
                }
            };
            resources.Add("MainLayout", mainLayoutStyle);

            var overlayLayoutStyle = new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = VisualElement.InputTransparentProperty, Value = true },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0d }
                }
            };
            resources.Add("OverlayLayout", overlayLayoutStyle);

            var overlayFrameStyle = new Style(typeof(Frame)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorMediumBackground") },
                    new Setter { Property = Frame.BorderColorProperty, Value = new DynamicResource("ColorBorder") },
                    CreateIdiomSetter(global::Xamarin.Forms.Layout.PaddingProperty, "0,10,0,10"),
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            };
            resources.Add("OverlayFrame", overlayFrameStyle);

            var overlayTitleStyle = new Style(typeof(Label)) {
                BasedOn = (Style)GetApplicationResource("GlobalLabelTitle"),
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("ColorText") },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize20") },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = global::Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };
            resources.Add("OverlayTitle", overlayTitleStyle);

            var overlayNameStyle = new Style(typeof(Label)) {
                BasedOn = (Style)GetApplicationResource("GlobalLabelRegular"),
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("ColorText") },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize18") },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = global::Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };
            resources.Add("OverlayName", overlayNameStyle);

            var achievementOverlayStarsStyle = new Style(typeof(Label)) {
                BasedOn = overlayNameStyle,
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize16") }
                }
            };
            resources.Add("AchievementOverlayStars", achievementOverlayStarsStyle);

            var storyOverlayLayoutStyle = new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Black },
                    new Setter { Property = VisualElement.InputTransparentProperty, Value = true },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            };
            resources.Add("StoryOverlayLayout", storyOverlayLayoutStyle);

            var storyOverlayTitleStyle = new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize24") },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    CreateIdiomSetter(global::Xamarin.Forms.View.MarginProperty, "0,15,0,15")
                }
            };
            resources.Add("StoryOverlayTitle", storyOverlayTitleStyle);

            var storyOverlayLineStyle = new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize15") },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            resources.Add("StoryOverlayLine", storyOverlayLineStyle);

            var storyOverlayEndStyle = new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize13") },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    CreateIdiomSetter(global::Xamarin.Forms.View.MarginProperty, "0,15,0,0")
                }
            };
            resources.Add("StoryOverlayEnd", storyOverlayEndStyle);

            var triggerLayoutStyle = new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = global::Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Start }
                }
            };
            resources.Add("TriggerLayout", triggerLayoutStyle);

            var triggerFrameStyle = new Style(typeof(Frame)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorDarkBackground") },
                    new Setter { Property = Frame.BorderColorProperty, Value = new DynamicResource("ColorBorder") },
                    CreateIdiomSetter(global::Xamarin.Forms.Layout.PaddingProperty, "5,1,5,1"),
                    CreateIdiomSetter(Frame.CornerRadiusProperty, "4"),
                    CreateIdiomSetter(VisualElement.TranslationYProperty, "-4"),
                    CreateIdiomSetter(VisualElement.HeightRequestProperty, "22")
                }
            };
            resources.Add("TriggerFrame", triggerFrameStyle);

            var triggerLabelStyle = new Style(typeof(Label)) {
                BasedOn = (Style)GetApplicationResource("GlobalLabelRegular"),
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("ColorText") },
                    new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("FontSize14") },
                    new Setter { Property = global::Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = global::Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.7 }
                }
            };
            resources.Add("TriggerLabel", triggerLabelStyle);

            var infinityFrameStyle = new Style(typeof(Frame)) {
                BasedOn = triggerFrameStyle,
                Setters = {
                    CreateIdiomSetter(global::Xamarin.Forms.Layout.PaddingProperty, "5,6,5,1")
                }
            };
            resources.Add("InfinityFrame", infinityFrameStyle);

            SummaryBar = new SummaryBar();
            EquationPanel = new EquationPanel();
            StudentsPanel = new StudentsPanel();
            TheoryPanel = new TheoryPanel();
            CustomTheoryPanel = new CustomTheoryPanel();
            NavigationBar = new NavigationBar();
            TriggerOverlay = new StackLayout();
            TriggerFrame = new Frame();
            TriggerLabel = new Label();
            InfinityOverlay = new StackLayout();
            InfinityFrame = new Frame();
            InfinityReachedTitle = new Label();
            InfinityReachedMessage = new Label();
            AchievementOverlay = new StackLayout();
            AchievementTitle = new Label();
            AchievementOverlayName = new Label();
            AchievementOverlayStars = new Label();
            StoryOverlay = new StackLayout();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElement(nameScope, "SummaryBar", SummaryBar);
            RegisterElement(nameScope, "EquationPanel", EquationPanel);
            RegisterElement(nameScope, "StudentsPanel", StudentsPanel);
            RegisterElement(nameScope, "TheoryPanel", TheoryPanel);
            RegisterElement(nameScope, "CustomTheoryPanel", CustomTheoryPanel);
            RegisterElement(nameScope, "NavigationBar", NavigationBar);
            RegisterElement(nameScope, "TriggerOverlay", TriggerOverlay);
            RegisterElement(nameScope, "TriggerFrame", TriggerFrame);
            RegisterElement(nameScope, "TriggerLabel", TriggerLabel);
            RegisterElement(nameScope, "InfinityOverlay", InfinityOverlay);
            RegisterElement(nameScope, "InfinityFrame", InfinityFrame);
            RegisterElement(nameScope, "InfinityReachedTitle", InfinityReachedTitle);
            RegisterElement(nameScope, "InfinityReachedMessage", InfinityReachedMessage);
            RegisterElement(nameScope, "AchievementOverlay", AchievementOverlay);
            RegisterElement(nameScope, "AchievementTitle", AchievementTitle);
            RegisterElement(nameScope, "AchievementOverlayName", AchievementOverlayName);
            RegisterElement(nameScope, "AchievementOverlayStars", AchievementOverlayStars);
            RegisterElement(nameScope, "StoryOverlay", StoryOverlay);

            Resources = resources;
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = (Color)GetApplicationResource("ColorDarkBackground");

            var rootLayout = new Grid();

            var mainLayout = new Grid {
                Style = mainLayoutStyle,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(SummaryBar, 0);
            mainLayout.Children.Add(SummaryBar);
            Grid.SetRow(EquationPanel, 1);
            mainLayout.Children.Add(EquationPanel);
            Grid.SetRow(StudentsPanel, 1);
            mainLayout.Children.Add(StudentsPanel);
            Grid.SetRow(TheoryPanel, 1);
            mainLayout.Children.Add(TheoryPanel);
            Grid.SetRow(CustomTheoryPanel, 1);
            mainLayout.Children.Add(CustomTheoryPanel);
            Grid.SetRow(NavigationBar, 2);
            mainLayout.Children.Add(NavigationBar);
            rootLayout.Children.Add(mainLayout);

            TriggerOverlay.IsVisible = false;
            TriggerOverlay.Style = triggerLayoutStyle;
            TriggerFrame.Style = triggerFrameStyle;
            TriggerLabel.Style = triggerLabelStyle;
            TriggerFrame.Content = TriggerLabel;
            TriggerOverlay.Children.Add(TriggerFrame);
            rootLayout.Children.Add(TriggerOverlay);

            InfinityOverlay.Style = triggerLayoutStyle;
            InfinityOverlay.IsVisible = false;
            InfinityFrame.Style = infinityFrameStyle;
            var infinityContent = new StackLayout { Spacing = 0d };
            InfinityReachedTitle.Style = triggerLabelStyle;
            InfinityReachedTitle.Text = (string)GetApplicationResource("MainPageInfinity1");
            infinityContent.Children.Add(InfinityReachedTitle);
            InfinityReachedMessage.Style = triggerLabelStyle;
            InfinityReachedMessage.HorizontalTextAlignment = TextAlignment.Center;
            infinityContent.Children.Add(InfinityReachedMessage);
            InfinityFrame.Content = infinityContent;
            InfinityOverlay.Children.Add(InfinityFrame);
            rootLayout.Children.Add(InfinityOverlay);

            AchievementOverlay.Style = overlayLayoutStyle;
            var achievementFrame = new Frame { Style = overlayFrameStyle };
            var achievementContent = new StackLayout();
            AchievementTitle.Style = overlayTitleStyle;
            achievementContent.Children.Add(AchievementTitle);
            AchievementOverlayName.Style = overlayNameStyle;
            achievementContent.Children.Add(AchievementOverlayName);
            AchievementOverlayStars.Style = achievementOverlayStarsStyle;
            achievementContent.Children.Add(AchievementOverlayStars);
            achievementFrame.Content = achievementContent;
            AchievementOverlay.Children.Add(achievementFrame);
            rootLayout.Children.Add(AchievementOverlay);

            StoryOverlay.Style = storyOverlayLayoutStyle;
            var storyTap = new TapGestureRecognizer();
            storyTap.Tapped += OnStoryTapped;
            StoryOverlay.GestureRecognizers.Add(storyTap);
            StoryOverlay.Children.Add(new Label { Style = storyOverlayTitleStyle, Text = "Chapter 1" });
            StoryOverlay.Children.Add(new Label { Style = storyOverlayLineStyle, Text = "This is a test line." });
            StoryOverlay.Children.Add(new Label { Style = storyOverlayEndStyle, Text = "(Tap anywhere to continue)" });
            rootLayout.Children.Add(StoryOverlay);

            Content = rootLayout;
        }

        private static object GetApplicationResource(string key) {
            return Application.Current.Resources[key];
        }

        private static Setter CreateIdiomSetter(BindableProperty property, string value) {
            var setter = new Setter { Property = property };
            var serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter }, typeof(Setter).GetRuntimeProperty("Value"), new NameScope()));
            setter.Value = ((IMarkupExtension)new OnIdiom { Value = value }).ProvideValue(serviceProvider);
            return setter;
        }

        private static void RegisterElement(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }
    }
}
