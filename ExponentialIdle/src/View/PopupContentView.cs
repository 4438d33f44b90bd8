/*
 * Base view for popup content that keeps its display options (title, background-tap closing, X
 * button, back-button handling, peeking, top-left image) in fields whose setters raise
 * property-change notifications so bindings see updates. Subclasses override the empty lifecycle
 * hooks and CanClose. Closing goes through RequestClose, which runs whatever OnCloseRequested
 * delegate the host has assigned.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public class PopupContentView : ContentView
    {
        private string _title = "";
        private bool _closeWhenBackgroundIsClicked = true;
        private bool _isXButtonVisible = true;
        private bool _disableOnBackButtonPressed = false;
        /// <summary>
        /// Left at the default false, unlike the other flags, which start explicitly set.
        /// </summary>
        private bool _isPeekable;
        private string _topLeftImage = "";

        public string Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }
        public bool CloseWhenBackgroundIsClicked { get => _closeWhenBackgroundIsClicked; set { _closeWhenBackgroundIsClicked = value; OnPropertyChanged(nameof(CloseWhenBackgroundIsClicked)); } }
        public bool DisableOnBackButtonPressed { get => _disableOnBackButtonPressed; set { _disableOnBackButtonPressed = value; OnPropertyChanged(nameof(DisableOnBackButtonPressed)); } }
        public bool IsXButtonVisible { get => _isXButtonVisible; set { _isXButtonVisible = value; OnPropertyChanged(nameof(IsXButtonVisible)); } }
        public bool IsPeekable { get => _isPeekable; set { _isPeekable = value; OnPropertyChanged(nameof(IsPeekable)); } }
        public string TopLeftImage { get => _topLeftImage; set { _topLeftImage = value; OnPropertyChanged(nameof(TopLeftImage)); } }

        /// <summary>
        /// Both delegates stay null until a host assigns them.
        /// </summary>
        public Func<Task> OnTopLeftImageTapped { get; set; }
        public Func<Task> OnCloseRequested { get; set; }
        public PopupPage Owner { get; set; }

        public PopupContentView()
        {
        }

        /// <summary>
        /// Every hook is empty here, with sync and async variants, so overrides can pick either
        /// style.
        /// </summary>
        public virtual void OnResume() { }
        public virtual void OnSleep() { }
        public virtual void OnAppearing() { }
        public virtual Task OnAppearingAsync() { return Task.CompletedTask; }
        public virtual void OnDisappearing() { }
        public virtual Task OnDisappearingAsync() { return Task.CompletedTask; }
        public virtual async Task OnTitleTouched(object sender, TouchActionEventArgs e)
        {
            await Task.CompletedTask;
        }
        public virtual bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Callers cannot await this; with no delegate assigned it awaits a completed task and does
        /// nothing.
        /// </summary>
        public async void RequestClose()
        {
            await (OnCloseRequested?.Invoke() ?? Task.CompletedTask);
        }
    }
}
