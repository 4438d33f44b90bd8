using System;

namespace ExponentialIdle.View
{
    /// <summary>
    /// The popup a script builds with ui.createPopup. Its content, title and flags are set by
    /// PopupProxy; the view only hands its appearing, disappearing and the game's ticks on to the
    /// script. Ticks are handed on only while the popup shows.
    /// </summary>
    public class JavascriptPopup : PopupContentView
    {
        private App _app;

        public event Action EventTickCompleted;
        public event Action EventOnAppearing;
        public event Action EventOnDisappearing;

        public JavascriptPopup(App app)
        {
            _app = app;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            EventOnAppearing?.Invoke();
        }

        public override void OnDisappearing()
        {
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            EventOnDisappearing?.Invoke();
            base.OnDisappearing();
        }

        private void OnTickCompleted()
        {
            EventTickCompleted?.Invoke();
        }
    }
}
