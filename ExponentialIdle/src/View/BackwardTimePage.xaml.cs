/*
 * Shows a locking page while the session's closed time lies ahead of the current UTC time,
 * counting down once a second and leaving when the time passes. A timer runs from appearing to
 * disappearing and calls UpdateTime, which moves its work onto the main thread. The escape button
 * sets the closed time to now, marks the session, and restarts the time updater.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackwardTimePage : ContentPage
    {
        readonly App _app;
        Timer _timer;
        public BackwardTimePage(App app)
        {
            _app = app;
            InitializeComponent();
            UpdateTime();
            // The escape layout stays visible only on a first use and a gap under seven days. For
            // example, a closed time six days ahead keeps it shown.
            if (_app.Session.HasGoneBackwardInTime || (_app.Session.SessionClosedTime - DateTime.UtcNow).TotalDays >= 7d)
            {
                MessedUpLayout.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _timer = new Timer((s) => UpdateTime(), null, 0, 1000);
        }

        protected override void OnDisappearing()
        {
            // Period -1 stops further callbacks without disposing. OnAppearing then creates a new
            // timer.
            _timer.Change(-1, -1);
            base.OnDisappearing();
        }

        void UpdateTime()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_app.Session.SessionClosedTime > DateTime.UtcNow)
                {
                    // The format gives days.hours:minutes:seconds, so 1 day 2h 3m 4s reads
                    // "01.02:03:04".
                    RemainingTime.Text = Localization.Format(Localization.Get("LockScreen1"), "\n" + (_app.Session.SessionClosedTime - DateTime.UtcNow).ToString(@"dd\.hh\:mm\:ss"));
                }
                else
                {
                    Navigation.PopAsync();
                    _app.TimeUpdater.Start();
                }
            });
        }

        async void OnBackButtonTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnMessedUpClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
            // Moving the closed time to now ends the lock. The flag hides this option on later
            // visits.
            _app.Session.SessionClosedTime = DateTime.UtcNow;
            _app.Session.HasGoneBackwardInTime = true;
            _app.TimeUpdater.Start();
        }
    }
}
