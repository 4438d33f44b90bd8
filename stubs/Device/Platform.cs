// Stand-in for the phone's side of Xamarin.Forms: what Forms.Init and the Android activity do.
// The thread that calls Init is the main thread; its work (BeginInvokeOnMainThread, timers,
// animation frames, await continuations) runs when that thread pumps the dispatcher with
// RunPending, RunUntil or Run. Init also makes that thread's synchronization context the main
// thread's, so a test that uses the device pumps it and does not await on that thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Services;

namespace HeadlessDevice
{
    public static class Platform
    {
        class Timer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        static readonly object _lock = new object();
        static readonly Queue<Action> _queue = new Queue<Action>();
        static readonly List<Timer> _timers = new List<Timer>();
        static readonly AutoResetEvent _wake = new AutoResetEvent(false);
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static Thread _mainThread;
        static Application _application;
        static Page _shownMainPage;
        static Page _shownPage;

        internal static HeadlessTicker AnimationTicker;

        /// <summary>
        /// The screen in device-independent units, from the display of the Xamarin.Essentials
        /// stand-in.
        /// </summary>
        public static Rectangle ScreenBounds
        {
            get
            {
                var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                return new Rectangle(0, 0, display.Width / display.Density, display.Height / display.Density);
            }
        }

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>
        /// Makes the calling thread the main thread and sets up Xamarin.Forms as an Android phone.
        /// Called again (by a test, say), it drops the work and timers left from before.
        /// </summary>
        public static void Init()
        {
            lock (_lock)
            {
                _queue.Clear();
                _timers.Clear();
            }
            _mainThread = Thread.CurrentThread;
            _application = null;
            _shownMainPage = null;
            _shownPage = null;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());

            Xamarin.Forms.Internals.Ticker.SetDefault(null);
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        /// <summary>
        /// Registers, for an app-store interface of the game (such as its app rating), a stand-in
        /// that prints what the store would open.
        /// </summary>
        public static void RegisterAppStore<T>() where T : class
        {
            DependencyService.RegisterSingleton(DispatchProxy.Create<T, AppStore>());
        }

        /// <summary>
        /// What the activity does with the application: shows its main page (and, from then on,
        /// whichever page is current) on the screen, then starts it.
        /// </summary>
        public static void LoadApplication(Application application)
        {
            _application = application;
            ShowCurrentPage();
            application.SendStart();
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            lock (_lock)
                _queue.Enqueue(action);
            _wake.Set();
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
                _timers.Add(new Timer { Due = _clock.Elapsed + interval, Interval = interval, Callback = callback });
            _wake.Set();
        }

        /// <summary>
        /// Runs on the main thread what is due: queued work (also the work it queues), timers
        /// and an animation frame. Returns how many pieces of work ran.
        /// </summary>
        public static int RunPending()
        {
            if (!IsMainThread)
                throw new InvalidOperationException("RunPending must be called on the main thread, the one that called Init.");

            int count = 0;
            foreach (Timer timer in DueTimers())
            {
                count++;
                if (timer.Callback())
                    lock (_lock)
                    {
                        timer.Due = _clock.Elapsed + timer.Interval;
                        _timers.Add(timer);
                    }
            }

            AnimationTicker?.Tick();

            // Work that queues itself again and again stops here after a while, so that a
            // caller's pump ends.
            for (int i = 0; i < 10000; i++)
            {
                Action action;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                        break;
                    action = _queue.Dequeue();
                }
                count++;
                action();
            }

            ShowCurrentPage();
            return count;
        }

        /// <summary>
        /// Pumps the main thread until condition holds or timeout has passed; returns whether it
        /// holds.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            TimeSpan end = _clock.Elapsed + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                    return true;
                TimeSpan now = _clock.Elapsed;
                if (now >= end)
                    return false;
                Wait(end - now);
            }
        }

        /// <summary>
        /// Pumps the main thread, as a phone's main loop, until stop holds.
        /// </summary>
        public static void Run(Func<bool> stop)
        {
            while (true)
            {
                RunPending();
                if (stop())
                    return;
                Wait(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Ends the running animations at their end values at once.
        /// </summary>
        public static void FinishAnimations() => AnimationTicker?.Finish();

        static void Wait(TimeSpan longest)
        {
            TimeSpan wait = longest;
            lock (_lock)
            {
                if (_queue.Count > 0)
                    return;
                foreach (Timer timer in _timers)
                    if (timer.Due - _clock.Elapsed < wait)
                        wait = timer.Due - _clock.Elapsed;
            }
            // About sixty frames a second while something animates.
            if (AnimationTicker != null && AnimationTicker.IsRunning && wait > TimeSpan.FromMilliseconds(16))
                wait = TimeSpan.FromMilliseconds(16);
            if (wait > TimeSpan.Zero)
                _wake.WaitOne(wait);
        }

        static List<Timer> DueTimers()
        {
            lock (_lock)
            {
                TimeSpan now = _clock.Elapsed;
                List<Timer> due = _timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ToList();
                _timers.RemoveAll(t => t.Due <= now);
                return due;
            }
        }

        /// <summary>
        /// The page on the screen: the last modal page, else the main page, through the current
        /// page of each navigation or tabbed page.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                Page page = _application?.MainPage;
                if (page?.Navigation.ModalStack.Count > 0)
                    page = page.Navigation.ModalStack.Last();
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>
        /// As the phone does when the current page changes: the old one disappears, the new one
        /// is laid out on the screen and appears. Every view shown is marked as drawn by the
        /// platform, so that its layout lays out its children; popups get the screen too.
        /// </summary>
        static void ShowCurrentPage()
        {
            if (_application == null)
                return;

            Page main = _application.MainPage;
            Page page = CurrentPage;
            if (page != _shownPage)
            {
                _shownPage?.SendDisappearing();
                _shownPage = page;
            }
            if (main != _shownMainPage)
            {
                _shownMainPage?.SendDisappearing();
                _shownMainPage = main;
            }
            if (page == null)
                return;

            Rectangle screen = ScreenBounds;
            var shown = new List<Page> { main };
            shown.AddRange(main.Navigation.ModalStack);
            shown.Add(page);
            shown.AddRange(PopupNavigation.Instance.PopupStack);
            foreach (Page p in shown.Distinct())
            {
                EnablePlatform(p);
                if (p.Bounds != screen)
                    p.Layout(screen);
            }
            main.SendAppearing();
            page.SendAppearing();
        }

        static void EnablePlatform(Element element)
        {
            if (element is IVisualElementController visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            foreach (Element child in element.LogicalChildren)
                EnablePlatform(child);
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    Post(_ =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    }, null);
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The stand-in for an app-store interface: it prints what the store would open.
    /// </summary>
    public class AppStore : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Console.WriteLine($"App store: {targetMethod.Name}: would open this app's store page");
            return null;
        }
    }
}
