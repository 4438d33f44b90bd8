/*
 * Holds the code side of a popup that lists custom theories and the view model behind each theory
 * row in that list. Each row is a Frame built from an inline XAML template whose bindings (Name,
 * Description, IsOfficial, TheoryTapped) match the view model's members. Tapping a row runs the
 * view model's command, which plays a click and pushes a second popup built from that row's
 * descriptor onto the given navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using System.Collections.Generic;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTheoryAddPopup : PopupContentView
    {
        /// <summary>
        /// Load XAML generated code
        /// </summary>
        void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CustomTheoryAddPopup));

            // Each lookup depends on an x:Name in the page XAML; a missing name leaves the field
            // null, and an element of another type makes the cast throw.
            this.TheoryUrlEntry = ((global::Xamarin.Forms.Entry)this.FindByName("TheoryUrlEntry"));
            this.ConnectAddButton = ((global::Xamarin.Forms.Button)this.FindByName("ConnectAddButton"));
            this.WaitingFrame = ((global::Xamarin.Forms.Frame)this.FindByName("WaitingFrame"));
            this.NoTheoriesFrame = ((global::Xamarin.Forms.Frame)this.FindByName("NoTheoriesFrame"));
            this.ErrorFrame = ((global::Xamarin.Forms.Frame)this.FindByName("ErrorFrame"));
            this.TheoryListFrame = ((global::Xamarin.Forms.StackLayout)this.FindByName("TheoryListFrame"));
            this.FilterEntry = ((global::Xamarin.Forms.Entry)this.FindByName("FilterEntry"));
            this.TheoryLayout = ((global::Xamarin.Forms.StackLayout)this.FindByName("TheoryLayout"));

        }

        /// <summary>
        /// Plain data shape with settable properties; name maps string keys to string values rather
        /// than holding a single name.
        /// </summary>
        private class RepoDescriptor
        {
            public string id { get; set; }
            public string relativeUrl { get; set; }
            public Dictionary<string, string> name { get; set; }
            public string authors { get; set; }
            public string description { get; set; }
            public string version { get; set; }
            public string releaseOrder { get; set; }

        }

        /// <summary>
        /// The view: prefix points at this assembly's OnIdiom extension, and the binding paths must
        /// stay in step with the property names of CustomTheoryAddViewModel.
        /// </summary>
        private const string TheoryTemplateXaml =
@"<Frame xmlns=""http://xamarin.com/schemas/2014/forms""
       xmlns:x=""http://schemas.microsoft.com/winfx/2009/xaml""
       xmlns:view=""clr-namespace:ExponentialIdle.View;assembly=ExponentialIdle""
       Style=""{DynamicResource TheoryFrame}"">
    <Frame.GestureRecognizers>
        <TapGestureRecognizer Command=""{Binding TheoryTapped}"" />
    </Frame.GestureRecognizers>
    <Grid>
        <Image Source=""star_full.png""
               HeightRequest=""{view:OnIdiom Value=24}""
               HorizontalOptions=""Start""
               VerticalOptions=""Center""
               Margin=""{view:OnIdiom Value='10,0,0,0'}""
               IsVisible=""{Binding IsOfficial}"" />
        <Grid RowDefinitions=""{view:OnIdiom Value='25,25'}"" RowSpacing=""0"">
            <Label Style=""{DynamicResource TheoryTitle}""
                   Text=""{Binding Name}""
                   Grid.Row=""0"" />
            <Label Style=""{DynamicResource TheoryDesc}""
                   Text=""{Binding Description}""
                   Grid.Row=""1"" />
        </Grid>
    </Grid>
</Frame>";

        private static DataTemplate CreateTheoryTemplate()
        {
            // The factory runs once per displayed item, so each row parses the XAML string into
            // its own new Frame.
            return new DataTemplate(() => new Frame().LoadFromXaml(TheoryTemplateXaml));
        }
    }

    public class CustomTheoryAddViewModel : NotifyPropertyChangedBase
    {

        private readonly App _app;
        private readonly INavigation _navigation;

        /// <summary>
        /// Read through to the descriptor on every access, and raises no change notification of its
        /// own.
        /// </summary>
        public string Name => Descriptor.Name;

        public ICommand TheoryTapped { get; set; }

        private string _description = "";

        private string _newString = Localization.Get("CustomTheoryNew");
        private string _updateAvailableString = Localization.Get("CustomTheoryUpdateAvailable");
        private string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;

        public string Description {
            get {
                return _description; 
            }
            set
            {
                // SetField raises a change notification, so a later assignment refreshes the bound
                // description label.
                SetField(ref _description, value);
            } 
        }

        /// <summary>
        /// Auto-properties raise no change notification, so a change made after binding does not
        /// reach the star image.
        /// </summary>
        public bool IsOfficial { get; set; }
        public bool UpdateAvailable { get; set; }

        public CustomTheoryDescriptor Descriptor { get; private set; }

        public CustomTheoryAddViewModel(App app, INavigation navigation, bool updateAvailable, CustomTheoryDescriptor descriptor)
        {
            _app = app; 
            _navigation = navigation;
            Descriptor = descriptor;
            // Dereferences descriptor directly, so a null descriptor throws here.
            IsOfficial = descriptor.IsOfficial;
            UpdateAvailable = updateAvailable;

            TheoryTapped = new Command(() => { OnTheoryTapped(); });

            // Without an update the description stays the empty string it was given at its
            // declaration.
            if(updateAvailable)
            {
                Description = _updateAvailableString; 
            }
        }

        private async void OnTheoryTapped()
        {
            Popup.GetCurrentPopupPage();
            AppServices.Instance.Sound.PlayClick();
            
            // A new popup is built on every tap, carrying this row's app and descriptor.
            var popup = new CustomTheoryAddFromRepoPopup(_app, Descriptor);

            await Popup.TryPush(_navigation, popup);
        }

    }
}
