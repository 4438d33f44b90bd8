/*
 * Shows the startup screen and, on later launches, replays offline progress while the game catches
 * up. OnAppearing fades the layout in and starts DoCatchUp. DoCatchUp waits until the page has a
 * real width, then runs the catch-up on a long-running task that calls UpdateProgress back with
 * each progress fraction. UpdateProgress reads game values on that worker thread and posts value
 * labels and graph points to the main thread. Flags skip a new post while the previous one is
 * still pending, except at progress 1. Holding the fast-forward control raises the speed handed
 * back to the catch-up loop, and after catch-up a tap ends the screen and runs the close callback.
 */
using CSharpMath.SkiaSharp;
using ExponentialIdle.Controller;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Switch = Xamarin.Forms.Switch;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : ContentPage
    {
        private readonly App _app;
        private readonly Action _onCaughtUp;
        private readonly Action _onClose;
        /// <summary>
        /// Created only after catch-up finishes and null at other times, so earlier taps are
        /// ignored; a tap completes it, letting DoCatchUp and then OnAppearing continue.
        /// </summary>
        private TaskCompletionSource<int> _tapTask;
        /// <summary>
        /// Bucket maxima waiting to be handed to the main thread; they pile up here while a graph
        /// post is still pending.
        /// </summary>
        private List<float> _equationGraphValues = new List<float>();
        /// <summary>
        /// Samples taken within the current 0.2% step; only their maximum becomes a graph point.
        /// </summary>
        private List<float> _equationGraphAverageValues = new List<float>();
        /// <summary>
        /// The chart's entry list, appended only on the main thread by UpdateGraph.
        /// </summary>
        private List<ChartEntry> _equationGraphEntries = new List<ChartEntry>();
        /// <summary>
        /// Next 0.2% step that triggers a new graph point; starting at -1 makes the very first
        /// callback record one.
        /// </summary>
        private int _nextProgressPoint = -1;
        private bool _fastForward;
        private double _calculationSpeed = 1; // = x ^ sec
        /// <summary>
        /// Guards _calculationSpeed and _accelerationLastTime, which the main-thread post updates
        /// and the catch-up thread reads.
        /// </summary>
        private object _accelerationLock = new object();
        private DateTime _accelerationLastTime = DateTime.UtcNow;
        private bool _isCatchingUp;
        /// <summary>
        /// Starts at zero so DoCatchUp blocks until OnSizeAllocated releases it once the page has a
        /// real width, since graph placement depends on Width.
        /// </summary>
        private SemaphoreSlim _catchUpThreadSemaphore = new SemaphoreSlim(0);
        private bool _catchUpThreadSemaphoreReleased;
        /// <summary>
        /// Last scale and shift computed by UpdateGraph, kept so the Width handler set up in
        /// CreateGraph can apply them after a WidthRequest change.
        /// </summary>
        private double _scaleX = 1.0;
        private double _translationX;
        /// <summary>
        /// Set on the catch-up thread when a values post is queued and cleared by that post, so
        /// further posts are skipped meanwhile.
        /// </summary>
        private bool _isDisplayingValues;
        private bool _isDisplayingGraph;
        private Session.OfflineGraphType _graphType = Session.OfflineGraphType.Function;
        private string _stringCurrencyInfinity = Localization.Get("CurrencyInfinity");

        private SplashScreenContext _context = new SplashScreenContext();

        public SplashScreen(App app, Action onCaughtUp, Action onClose)
        {
            _app = app;
            _onCaughtUp = onCaughtUp;
            _onClose = onClose;

            InitializeComponent();

            BindingContext = _context;
        }

        /// <summary>
        /// Guards against the page appearing again while the fade and catch-up sequence is still
        /// running.
        /// </summary>
        private bool _isAppearing = false;
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_isAppearing)
            {
                return;
            }
            _isAppearing = true;

            uint fadeTime = 500;
            // A first launch skips catch-up and only shows the welcome text for about three
            // seconds before closing.
            if (_app.Session.IsFirstLaunch)
            {
                TitleLabel.IsVisible = false;
                WelcomeLabel.IsVisible = true;

                await Task.Delay(200);
                await MainLayout.FadeTo(1, fadeTime);
                await Task.Delay(3000);
                await MainLayout.FadeTo(0, fadeTime);
                await Task.Delay(50);
            }
            else
            {
                InitOfflineProgressLayout();
                // Fade-in and catch-up run together; the fade-out starts only after catch-up,
                // including the closing tap, has completed.
                Task fadeInTask = MainLayout.FadeTo(1, fadeTime);
                Task catchUpTask = DoCatchUp();
                await Task.WhenAll(new List<Task> { fadeInTask, catchUpTask });

                await MainLayout.FadeTo(0, fadeTime);
                await Task.Delay(50);
            }

            _isAppearing = false;
            _onClose.Invoke();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width is 0 before layout; releasing only once keeps the semaphore count at one, so a
            // single wait passes.
            if (width > 0 && !_catchUpThreadSemaphoreReleased)
            {
                _catchUpThreadSemaphore.Release();
                _catchUpThreadSemaphoreReleased = true;
            }
        }

        void InitOfflineProgressLayout()
        {
            ProgressLayout.IsVisible = true;

            CreateEquationGraph();

            TimeSpan offlineTime = DateTime.UtcNow - _app.Session.SessionClosedTime;
            // Hours come from TotalHours so they do not wrap at a day; e.g. 27 h 5 min 3 s gives
            // 27:05:03.
            string timeText = Localization.Format("{0:00}:{1:00}:{2:00}", (int)offlineTime.TotalHours, offlineTime.Minutes, offlineTime.Seconds);
            IdleTime.LaTeX = Localization.Format(Localization.Get("SplashScreen2"), timeText);

            // Matching children are collected before removal because the Where runs over the same
            // collection; columns to the right of the removed one then shift left by one.
            void RemoveColumn(Grid grid, int column)
            {
                List<Xamarin.Forms.View> removeList = new List<Xamarin.Forms.View>();
                foreach (Xamarin.Forms.View child in grid.Children.Where(child => Grid.GetColumn(child) == column))
                {
                    removeList.Add(child);
                }
                foreach (Xamarin.Forms.View remove in removeList)
                {
                    grid.Children.Remove(remove);
                }
                foreach (Xamarin.Forms.View moveLeft in grid.Children.Where(child => Grid.GetColumn(child) > column))
                {
                    Grid.SetColumn(moveLeft, Grid.GetColumn(moveLeft) - 1);
                }
            }
            if (!_app.Automation.PrestigeEnable)
            {
                RemoveColumn(ValueGrid1, 2);
            }

            bool tauSupported = _app.Theories.ActiveTheory?.IsTauSupported() ?? false;
            bool ctTauSupported = _app.CustomTheories.ActiveTheory?.IsTauSupported() ?? false;
            if (!_app.Automation.SupremacyEnable && !tauSupported && !ctTauSupported)
            {
                ValueGrid2.IsVisible = false;
                ValueGrid2Bar.IsVisible = false;
            }
            else
            {
                // Columns are removed from the highest index down, so each removal leaves the
                // indices of the columns still to remove unchanged.
                if (!_app.Automation.SupremacyEnable)
                {
                    RemoveColumn(ValueGrid2, 2);
                }
                if (!ctTauSupported)
                {
                    RemoveColumn(ValueGrid2, 1);
                }
                if (!tauSupported)
                {
                    RemoveColumn(ValueGrid2, 0);
                }
            }

            _graphType = _app.Sync(() => _app.Session.OfflineGraph);
            // A saved tau graph choice falls back to the function graph when the matching active
            // theory doesn't support tau.
            if ((_graphType == Session.OfflineGraphType.Tau && !tauSupported)
                || (_graphType == Session.OfflineGraphType.CustomTau && !ctTauSupported))
            {
                _graphType = Session.OfflineGraphType.Function;
            }
        }

        async Task DoCatchUp()
        {
            await _catchUpThreadSemaphore.WaitAsync();

            _accelerationLastTime = DateTime.UtcNow;
            _isCatchingUp = true;

            // LongRunning hints at a dedicated thread for the blocking catch-up; UpdateProgress is
            // passed as the progress callback and marshals its UI work with
            // BeginInvokeOnMainThread.
            await Task.Factory.StartNew(() =>
            {
                _app.TimeUpdater.CatchUp(
                    _app.Session.SessionClosedTime,
                    new TimeUpdater.ReportProgressAction(UpdateProgress)
                    );
            }, TaskCreationOptions.LongRunning);

            // Clearing this makes OnFastForward ignore further presses, and the control is also
            // made input-transparent and faded out.
            _isCatchingUp = false;
            _onCaughtUp?.Invoke();

            ProgressLabel.Text = Localization.Get("SplashScreen4");
            FastForwardLayout.InputTransparent = true;
            _ = FastForwardLayout.FadeTo(0, 500);

            // The screen stays up until OnMainLayoutTapped completes this task.
            _tapTask = new TaskCompletionSource<int>();
            await _tapTask.Task;
            _tapTask = null;
        }

        private void OnLabelTouched(object sender, TouchActionEventArgs e)
        {
            // Forcibly stop calculations if it runs too long.
            if (e.Type == TouchActionType.Longpress)
            {
                _app.CustomTheories.ActiveCustomTheory?.Services.Context.ForceStop();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return true; // Consume event (do nothing)
        }

        void CreateEquationGraph()
        {
            CreateGraph(EquationGraph, _equationGraphEntries);
        }

        void CreateGraph(Microcharts.Forms.ChartView chartView, List<ChartEntry> entries)
        {
            var chart = new LineChart
            {
                Entries = entries,
                PointMode = PointMode.None,
                LineMode = LineMode.Straight,
                Margin = 0,
            };
            chartView.Chart = chart;
            chartView.Chart.BackgroundColor = SKColors.Transparent;
            chartView.Chart.LabelTextSize = 0;

            // The chart starts collapsed to zero scale and shifted half a page left until the
            // first UpdateGraph sets a real scale.
            chartView.ScaleX = 0;
            chartView.TranslationX = -0.5 * Width;
            // When a new WidthRequest from UpdateGraph takes effect, the stored scale and shift
            // are applied to the resized view and it is redrawn.
            chartView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Width))
                {
                    chartView.ScaleX = _scaleX;
                    chartView.TranslationX = _translationX;
                    chartView.InvalidateSurface();
                }
            };
        }

        void UpdateProgress(double progress, out double speed)
        {
            // Progress fractions map to 500 steps; the rounding below turns e.g. 0.1234 into 61.7
            // + 0.5 = 62.2, which is step 62.
            double PROGRESS_RESOLUTION = 500; // 1/500 = 0.2%

            // Update graph values frequently per 0.2%
            int progressPoint = (int)(progress * PROGRESS_RESOLUTION + 0.5);

            BigNumber functionValue = _app.Function.Value;
            // Stars, prestiges and supremacies are shown as differences from the amounts stored in
            // the session.
            BigNumber starAmount = _app.Stars.Amount - _app.Session.PreviousStarAmount;
            long prestigeCount = _app.Statistics.PrestigeCount - _app.Session.PreviousPrestigeCount;
            long supremacyCount = _app.Statistics.SupremacyCount - _app.Session.PreviousSupremacyCount;

            Theory tauTheory = _app.Theories.ActiveTheory;
            string theoryTauSymbol = "";
            BigNumber theoryTau = BigNumber.Zero;
            if (tauTheory != null)
            {
                theoryTauSymbol = tauTheory.LatexSymbol;
                theoryTau = tauTheory.Tau;
            }
            Theory ctTauTheory = _app.CustomTheories.ActiveTheory;
            string ctTauSymbol = "";
            BigNumber ctTau = BigNumber.Zero;
            if (ctTauTheory != null)
            {
                ctTauSymbol = ctTauTheory.LatexSymbol;
                ctTau = ctTauTheory.Tau;
            }

            // Only one values post is queued at a time; the call at progress 1 always posts, so
            // the final numbers are shown.
            if (!_isDisplayingValues || progress == 1)
            {
                _isDisplayingValues = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    Progress.Progress = progress;
                    _context.FunctionValue = "$" + (_app.Prestige.IsInfinite(functionValue) ?
                            _stringCurrencyInfinity : 
                            functionValue.ToString(4, int.MaxValue, BigNumber.ToStringRoundingRule.Down));
                    _context.StarAmount = starAmount.ToString(0);
                    _context.PrestigeCount = prestigeCount.ToString();
                    _context.SupremacyCount = supremacyCount.ToString();
                    _context.TheorySymbol = theoryTauSymbol;
                    _context.TheoryTau = theoryTau.ToString(2, int.MaxValue, BigNumber.ToStringRoundingRule.Down);
                    _context.CTSymbol = ctTauSymbol;
                    _context.CTTau = ctTau.ToString(2, int.MaxValue, BigNumber.ToStringRoundingRule.Down);

                    DateTime t = DateTime.UtcNow;
                    const double MAX_RECORD_SECONDS = 10;
                    // Speed doubles for each second elapsed while fast-forward is held and
                    // quarters per second otherwise, then is clamped to 1..50. E.g. speed 4 after
                    // 0.5 s held gives 4 × 2^0.5 ≈ 5.66, and after 0.5 s released gives 4 × 2^-1 =
                    // 2. The 10 s cap limits the factor to 1024 before clamping.
                    double deltaSeconds = Math.Min(MAX_RECORD_SECONDS, (DateTime.UtcNow - _accelerationLastTime).TotalSeconds);
                    double acceleration = Math.Pow(2, deltaSeconds);
                    double deceleration = Math.Pow(2, -2 * deltaSeconds);
                    string calculationSpeedText;
                    lock (_accelerationLock)
                    {
                        _calculationSpeed *= _fastForward ? acceleration : deceleration;
                        _calculationSpeed = Math.Min(Math.Max(1.0, _calculationSpeed), 50.0);
                        _accelerationLastTime = t;
                        calculationSpeedText = _calculationSpeed.ToString(_calculationSpeed >= 10 ? "0.00" : "0.000");
                    }
                    FastForwardLabel.Text = "x" + calculationSpeedText;

                    _isDisplayingValues = false;
                });
            }

            // Record equation result in 0.2%
            float currentValue = (float)(functionValue.Log10() + BigNumber.One).Log10().ToDouble();
            // Each sample is log10(log10(f) + 1), which squeezes huge function values into a
            // chartable range; e.g. f = 1e100 gives log10(101) ≈ 2.004.
            _equationGraphAverageValues.Add(currentValue);
            // A point is emitted when the step passes _nextProgressPoint, and also at the start
            // and end; it is the maximum of the samples taken since the last point.
            if (progressPoint > _nextProgressPoint
                || progress == 0
                || progress == 1)
            {
                float bucketMax = _equationGraphAverageValues.Max();
                _equationGraphAverageValues.Clear();
                _equationGraphValues.Add(bucketMax);

                // The pending values are copied and cleared before posting, so the catch-up thread
                // can keep filling _equationGraphValues while the main thread draws the copy.
                if (!_isDisplayingGraph || progress == 1)
                {
                    _isDisplayingGraph = true;
                    List<float> newEquationGraphValues = new List<float>(_equationGraphValues);
                    _equationGraphValues.Clear();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UpdateGraph(newEquationGraphValues, _equationGraphEntries, progress, EquationGraph);
                        _isDisplayingGraph = false;
                    });
                }

                _nextProgressPoint = progressPoint + 1;
            }

            // The speed returned to the catch-up loop is read under the lock because the
            // main-thread post changes it.
            lock (_accelerationLock)
            {
                speed = _calculationSpeed;
            }
        }

        /// <summary>
        /// Appends the new points, then sizes and shifts the chart so its line covers roughly the
        /// progress fraction of the page width.
        /// </summary>
        void UpdateGraph(List<float> newGraphValues, List<ChartEntry> entries, double progress, Microcharts.Forms.ChartView chartView)
        {
            foreach (float newValue in newGraphValues)
            {
                entries.Add(new ChartEntry(newValue) { Color = SKColors.DarkGray });
            }

            int count = entries.Count;
            // Progress 0.25 with 11 entries gives 0.25 × 11 / 10 = 0.275; with a single entry the
            // divisor is 1.
            double canvasWidth = progress * count / (count > 1 ? count - 1 : 1);
            // ScaleX scales around the view's centre by default, so the view is shifted left by
            // half of the unused (1 − progress) share of the width to keep its left edge near the
            // left side.
            double translationXBase = 0.5 * Width * (progress - 1.0);
            double widthRequest = Width;
            // For a scale below about 1, the view is laid out at the next tenth of the page width
            // above it and the scale is divided to match. E.g. 0.275 gives width 0.3 × Width and
            // scale 0.275 / 0.3 ≈ 0.917. The 0 step never matches, and a scale of 1 or more keeps
            // the full width.
            for (double snapping = 0; snapping < 1; snapping += 0.1)
                if (canvasWidth < snapping)
                {
                    widthRequest *= snapping;
                    canvasWidth /= snapping;
                    break;
                }

            _scaleX = canvasWidth;
            _translationX = translationXBase;
            // Changing WidthRequest triggers a relayout, and the Width handler from CreateGraph
            // then applies _scaleX and _translationX; they are set directly only when the width
            // stays the same.
            if (chartView.WidthRequest == widthRequest)
            {
                chartView.ScaleX = canvasWidth;
                chartView.TranslationX = translationXBase;
                chartView.InvalidateSurface();
            }
            else
            {
                chartView.WidthRequest = widthRequest;
            }
        }

        private void OnMainLayoutTapped(object sender, EventArgs e)
        {
            // TrySetResult ignores any tap that arrives after the task has already completed.
            if (_tapTask != null)
            {
                _tapTask.TrySetResult(0);
            }
        }

        private void OnFastForward(object sender, TouchActionEventArgs e)
        {
            // Presses count only while catching up, because afterwards the control is faded out
            // and input-transparent.
            if (_isCatchingUp)
            {
                if (e.Type == TouchActionType.Pressed)
                {
                    // Full opacity marks fast-forward as held; release, long-press release or
                    // cancel returns it to half opacity and lets the speed decay.
                    FastForwardLayout.Opacity = 1.0;
                    _fastForward = true;
                }
                else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased || e.Type == TouchActionType.Cancelled)
                {
                    FastForwardLayout.Opacity = 0.5;
                    _fastForward = false;
                }
            }
        }

        /// <summary>
        /// Same press and release handling as OnFastForward, without the catch-up check.
        /// </summary>
        private void OnSwitchFunction(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Pressed)
            {
                FastForwardLayout.Opacity = 1.0;
                _fastForward = true;
            }
            else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased || e.Type == TouchActionType.Cancelled)
            {
                FastForwardLayout.Opacity = 0.5;
                _fastForward = false;
            }
        }
    }
}
