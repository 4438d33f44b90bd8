/*
 * Wraps a PopupContentView in a popup page on the Rg.Plugins.Popup stack and copies the content's
 * title, close settings, X button, peek button and top-left image onto the page, updating them
 * when the content raises PropertyChanged. Static state records which call sites have a popup
 * open, so the same source line cannot push a second copy until the first is popped. Init must run
 * first to hook the Popped event that releases those entries. A press-and-drag on the peek button
 * hides popups to show what lies beneath, and blocks new pushes while it lasts. Lifecycle calls
 * are passed on to the content.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Popup : PopupPage
    {
        /// <summary>
        /// Shared by every popup: while any popup is peeking, TryPush refuses all pushes.
        /// </summary>
        static bool _isPeeking = false;
        /// <summary>
        /// Holds one key per open Popup, built from the caller's file path and line number.
        /// </summary>
        static HashSet<string> _popupNames = new HashSet<string>();
        public static void Init()
        {
            // Without this handler, keys are never removed and each call site could push only
            // once.
            PopupNavigation.Instance.Popped += OnPopped;
        }

        static void OnPopped(object sender, Rg.Plugins.Popup.Events.PopupNavigationEventArgs e)
        {
            // Only Popup pages carry a key, so other PopupPage types on the stack are ignored.
            if (e.Page is Popup popup)
                _popupNames.Remove(popup._name);
        }

        public static async Task<bool> TryPush(INavigation navigation, PopupContentView content,
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            string key = sourceFilePath + sourceLineNumber;
            if (!_isPeeking && !_popupNames.Contains(key))
            {
                // The key is added before the await, so a second call from the same line during
                // the push animation is already rejected.
                _popupNames.Add(key);
                await navigation.PushPopupAsync(new Popup(content, key));
                return true;
            }
            else
            {
                return false;
            }
        }

        public static async Task PopAsync(INavigation navigation)
        {
            // Popping is skipped when the stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await navigation.PopPopupAsync();
        }

        public static async Task PopAsync(INavigation navigation, PopupPage page)
        {
            // Removes this exact page even when it is not the top of the stack.
            if (page != null && PopupNavigation.Instance.PopupStack.Count > 0)
                await navigation.RemovePopupPageAsync(page);
        }

        public static PopupPage GetCurrentPopupPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                return PopupNavigation.Instance.PopupStack.Last();

            return null;
        }

        public static PopupPage GetPreviousPopupPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 1)
                return PopupNavigation.Instance.PopupStack.ElementAt(PopupNavigation.Instance.PopupStack.Count - 2);

            return null;
        }

        public static async Task PopAllAsync(INavigation navigation)
        {
            if (PopupNavigation.Instance.PopupStack.Any())
                await navigation.PopAllPopupAsync();
        }

        PopupContentView _content;
        Point _peekLocation;
        string _name;
        bool _isContentPropertyChangedSet;

        public Popup(PopupContentView content, string name)
        {
            InitializeComponent();

            _content = content;
            _name = name;
            // Gives the content a reference back to the page that hosts it.
            _content.Owner = this;

            TitleLabel.Text = content.Title;
            TitleLabel.IsVisible = !string.IsNullOrEmpty(content.Title);
            InnerContentView.Content = content;
            CloseWhenBackgroundIsClicked = content.CloseWhenBackgroundIsClicked;
            XButton.IsVisible = content.IsXButtonVisible;
            PeekButton.IsVisible = _content.IsPeekable;

            // Close requests from the content go through Close, so CanClose can still refuse them.
            content.OnCloseRequested += Close;

            if (!string.IsNullOrEmpty(_content.TopLeftImage))
            {
                CustomButton.IsVisible = true;
                CustomImage.Source = ImageSource.FromFile(_content.TopLeftImage);
            }

            _content.PropertyChanged += OnContentPropertyChanged;
            // Marks the handler as attached so OnAppearing does not subscribe it a second time.
            _isContentPropertyChangedSet = true;
        }

        public void OnResume()
        {
            _content.OnResume();
        }

        public void OnSleep()
        {
            DeactivatePeek();
            _content.OnSleep();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Re-attaches the handler when the page appears again after OnDisappearing removed it.
            if (!_isContentPropertyChangedSet) _content.PropertyChanged += OnContentPropertyChanged;
            _isContentPropertyChangedSet = true;

            _content.OnAppearing();
            await _content.OnAppearingAsync();
        }

        protected override async void OnDisappearing()
        {
            // Restores every hidden popup before this one leaves, so a peek cannot leave pages
            // invisible.
            DeactivatePeek();

            // Teardown runs in the opposite order to OnAppearing: the async hook first, then the
            // sync one.
            await _content.OnDisappearingAsync();
            _content.OnDisappearing();

            _content.PropertyChanged -= OnContentPropertyChanged;
            _isContentPropertyChangedSet = false;

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the popup stays open.
            if (_content.DisableOnBackButtonPressed)
                return true;

            return base.OnBackButtonPressed();
        }

        void OnPeekTouched(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Pressed)
            {
                AppServices.Instance.Sound.PlayClick();
                // The press point becomes the origin that UpdatePeek measures drag distance from.
                _peekLocation = e.AbsoluteLocation;
                _isPeeking = true;
                UpdatePeek(e.AbsoluteLocation);
            }
            else if (e.Type == TouchActionType.Moved)
            {
                UpdatePeek(e.AbsoluteLocation);
            }
            else if (e.Type == TouchActionType.Released)
            {
                DeactivatePeek();
            }
            else if (e.Type == TouchActionType.LongpressReleased)
            {
                DeactivatePeek();
            }
            else if (e.Type == TouchActionType.Cancelled)
            {
                DeactivatePeek();
            }
        }
        async void OnCustomTouched(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                // This handler is optional; when it is null, a tap does nothing.
                if (_content.OnTopLeftImageTapped != null)
                    await _content.OnTopLeftImageTapped.Invoke();
            }
        }

        void UpdatePeek(Point location)
        {
            double deltaX = location.X - _peekLocation.X;
            double deltaY = location.Y - _peekLocation.Y;
            double distance = Math.Pow(deltaX * deltaX + deltaY * deltaY , 0.5);
            // Each page is shown only when its value drops below zero, and the value rises by 2
            // per page from the bottom of the stack. At distance 0 the bottom page gets 1.2 and
            // all pages are hidden. The bottom page shows once the drag passes 60 units and the
            // next one past 160, so dragging further reveals more of the stack.
            double peekRange = 1 - distance / 50 + 0.2;

            foreach (PopupPage item in PopupNavigation.Instance.PopupStack)
            {
                item.IsVisible = peekRange < 0;

                // On iOS, a hidden page also stops taking touches, so input reaches what lies
                // beneath it.
                if (Device.RuntimePlatform == Device.iOS)
                    item.InputTransparent = !item.IsVisible;

                peekRange += 2;
            }
        }

        void DeactivatePeek()
        {
            // Clearing the flag lets TryPush accept pushes again.
            _isPeeking = false;

            foreach (PopupPage item in PopupNavigation.Instance.PopupStack)
            {
                item.Opacity = 1f;
                item.IsVisible = true;

                if (Device.RuntimePlatform == Device.iOS)
                    item.InputTransparent = false;
            }
        }

        async void OnXTapped(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                await Close();
            }
        }

        async void OnTitleTouched(object sender, TouchActionEventArgs e)
        {
            // Every touch type is forwarded without filtering; the content decides which ones to
            // act on.
            await _content.OnTitleTouched(sender, e);
        }

        /// <summary>
        /// CanClose lets the content refuse; both the X button and the content's own close requests
        /// end up here.
        /// </summary>
        async Task Close()
        {
            // This removes this page from the popup stack, wherever it sits.
            if (_content.CanClose())
                await PopAsync(Navigation, this);
        }

        /// <summary>
        /// Each branch updates one part of the page and returns; any other property name is
        /// ignored.
        /// </summary>
        void OnContentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_content.Title))
            {
                TitleLabel.Text = _content.Title;
                return;
            }

            if (e.PropertyName == nameof(_content.CloseWhenBackgroundIsClicked))
            {
                CloseWhenBackgroundIsClicked = _content.CloseWhenBackgroundIsClicked;
                return;
            }

            if (e.PropertyName == nameof(_content.IsXButtonVisible))
            {
                XButton.IsVisible = _content.IsXButtonVisible;
                return;
            }

            if (e.PropertyName == nameof(_content.IsPeekable))
            {
                PeekButton.IsVisible = _content.IsPeekable;
                return;
            }
        }
    }
}
