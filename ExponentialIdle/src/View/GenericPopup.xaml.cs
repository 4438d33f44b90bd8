/*
 * A reusable popup shows up to three message lines and up to three buttons, all set through
 * properties before it is shown. Static factories preset localized titles and labels for
 * confirmation or information use. When the popup appears, each label or button with non-empty
 * text is made visible and filled. A button click plays a sound, reports the button number, pops
 * the popup, then runs that button's sync action followed by its async action.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericPopup : PopupContentView
    {
        private readonly App _app;

        /// <summary>
        /// Button 1 carries the yes label and button 2 the no label, so Button1Action and
        /// Button2Action decide the two outcomes.
        /// </summary>
        public static GenericPopup CreateConfirmation(App app)
        {
            return new GenericPopup(app)
            {
                Title = Localization.Get("GenPopupConfirm"),
                Message2 = Localization.Get("GenPopupContinue"),
                Button1Label = Localization.Get("GenPopupYes"),
                Button2Label = Localization.Get("GenPopupNo")
            };
        }

        /// <summary>
        /// Message1 is left unset here, so no message line appears unless one is assigned before
        /// the popup is shown.
        /// </summary>
        public static GenericPopup CreateInformation(App app)
        {
            return new GenericPopup(app)
            {
                Title = Localization.Get("GenPopupInfo"),
                Button1Label = Localization.Get("GenPopupClose")
            };
        }

        public static GenericPopup CreateInformation(App app, string title, string message1)
        {
            return new GenericPopup(app)
            {
                Title = title,
                Message1 = message1,
                Button1Label = Localization.Get("GenPopupClose")
            };
        }

        public string Message1 { get; set; }
        public string Message2 { get; set; }
        public string Message3 { get; set; }

        /// <summary>
        /// An empty label keeps its button hidden, because OnAppearing only shows buttons with
        /// non-empty text.
        /// </summary>
        public string Button1Label { get; set; } = "";
        public string Button2Label { get; set; } = "";
        public string Button3Label { get; set; } = "";

        /// <summary>
        /// Receives the clicked button number, 1 to 3, before the popup is popped; the per-button
        /// actions run only after it is gone.
        /// </summary>
        public Action<int> PrePopButtonAction;

        public Action Button1Action { get; set; }
        public Func<Task> Button1ActionAsync { get; set; }
        public Action Button2Action { get; set; }
        public Func<Task> Button2ActionAsync { get; set; }
        public Action Button3Action { get; set; }
        public Func<Task> Button3ActionAsync { get; set; }

        public Action DisappearingAction { get; set; }
        public Func<Task> DisappearingActionAsync { get; set; }

        public GenericPopup(App app)
        {
            _app = app;

            InitializeComponent();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Text is copied only here, so changing these properties after the popup has appeared
            // does not update what is shown.
            if (!string.IsNullOrEmpty(Message1))
            {
                Message1Label.IsVisible = true;
                Message1Label.Text = Message1;
            }

            if (!string.IsNullOrEmpty(Message2))
            {
                Message2Label.IsVisible = true;
                Message2Label.Text = Message2;
            }

            if (!string.IsNullOrEmpty(Message3))
            {
                Message3Label.IsVisible = true;
                Message3Label.Text = Message3;
            }

            if (!string.IsNullOrEmpty(Button1Label))
            {
                Button1.IsVisible = true;
                Button1.Text = Button1Label;
            }

            if (!string.IsNullOrEmpty(Button2Label))
            {
                Button2.IsVisible = true;
                Button2.Text = Button2Label;
            }

            if (!string.IsNullOrEmpty(Button3Label))
            {
                Button3.IsVisible = true;
                Button3.Text = Button3Label;
            }
        }

        /// <summary>
        /// When both disappearing actions are set, the sync one runs first and the async one is
        /// then awaited.
        /// </summary>
        public override async Task OnDisappearingAsync()
        {
            await base.OnDisappearingAsync();
            if (DisappearingAction != null)
            {
                DisappearingAction();
            }

            if (DisappearingActionAsync != null) await DisappearingActionAsync();
        }

        /// <summary>
        /// The popup is removed from navigation before either action runs, and the sync action
        /// always runs before the async one.
        /// </summary>
        private async Task OnButtonClicked(int button, Action action, Func<Task> actionAsync)
        {
            AppServices.Instance.Sound.PlayClick();
            PrePopButtonAction?.Invoke(button);
            await Popup.PopAsync(Navigation);
            action?.Invoke();
            if (actionAsync != null) await actionAsync();
        }

        /// <summary>
        /// Each handler passes its own fixed number, so PrePopButtonAction can tell the three
        /// buttons apart.
        /// </summary>
        private async void OnButton1Clicked(object sender, EventArgs e)
        {
            await OnButtonClicked(1, Button1Action, Button1ActionAsync);
        }
        private async void OnButton2Clicked(object sender, EventArgs e)
        {
            await OnButtonClicked(2, Button2Action, Button2ActionAsync);
        }
        private async void OnButton3Clicked(object sender, EventArgs e)
        {
            await OnButtonClicked(3, Button3Action, Button3ActionAsync);
        }
    }
}
