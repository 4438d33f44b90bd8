/*
 * Shows one view model per theory, built once in the constructor and bound to TheoryLayout on
 * appearing. While visible it handles each time-updater tick by chaining every view model's update
 * into one delegate and passing it to MainThread.InvokeOrQueue.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CSharpMath.Forms;
using Rg.Plugins.Popup.Services;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TheorySelectorPopup : PopupContentView
    {
        private readonly App _app;

        private readonly List<TheoryViewModel> _context = new List<TheoryViewModel>();

        public TheorySelectorPopup(App app) {
            _app = app;
            InitializeComponent();
            Title = Localization.Get("TheoryPopupTitle");

            foreach (Theory theory in _app.Theories.TheoryList)
            {
                _context.Add(new TheoryViewModel(app, Navigation, theory, app.Theories, app.Researches));
            }
        }

        public override void OnAppearing() {
            base.OnAppearing();
            BindableLayout.SetItemsSource(TheoryLayout, _context);
            // Every appearance adds a handler, so the removal in OnDisappearing keeps handlers
            // from stacking up and stops ticks reaching a hidden popup.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
        }

        public override void OnDisappearing() {
            base.OnDisappearing();
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
        }

        private void OnTickCompleted() {
            // Starts as null, so if there are no theories it stays null.
            Action update = null;
            foreach(TheoryViewModel theory in _context){
                // Each Update returns an Action. Adding them builds one multicast delegate that
                // runs them in list order.
                update += theory.Update();
            }
            MainThread.InvokeOrQueue("TheorySelector", update);
        }

        private async void OnCloseClicked(object sender, EventArgs e) {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
		}

	}
}
