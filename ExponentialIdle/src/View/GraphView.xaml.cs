/*
 * Collects values pushed from the game side and, on each timer tick, moves them on the main thread
 * into a rolling line chart whose vertical bounds ease toward the data. AddValue appends under a
 * lock. Update swaps that buffer out, rebuilds the chart entries once every five values, and in
 * between animates scale and translation so the line seems to scroll. Init must run before Connect
 * or Disconnect, since both use the stored App. ClearGraph resets the buffers and bounds to their
 * sentinels, so the next rebuild starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExponentialIdle.Controller;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentView {
        public static SKColor GraphColor { get; set; } = SKColors.DarkGray;

        
        private App _app;

        /// <summary>
        /// Cycles 0 to 4, one step per value; the chart entries are rebuilt only when it is 0.
        /// </summary>
        private int _graphTick = 0;
        /// <summary>
        /// MinValue and MaxValue act as unset sentinels. The current pair is applied to the chart;
        /// the next pair holds smoothed targets that are adopted after each rebuild.
        /// </summary>
        private float _graphMinValue = float.MinValue;
        private float _graphMaxValue = float.MaxValue;
        private float _graphNextMinValue = float.MinValue;
        private float _graphNextMaxValue = float.MaxValue;

        private string _name;

        /// <summary>
        /// Written by AddValue and swapped out by Update, so it is only touched under _valuesLock.
        /// </summary>
        private List<float> _values = new List<float>();
        private readonly object _valuesLock = new object();
        private List<float> _equationGraphValues = new List<float>();
        private List<ChartEntry> _equationGraphEntries = new List<ChartEntry>();

        public GraphView() {
            InitializeComponent();

            CreateEquationGraph();
        }

        public void Init(App app, string name) {
            this._app = app;
            this._name = name;

            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }        

        public void Connect() {
            _app.TimeUpdater.TickCompleted += Update;
            
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }
        
        public void Disconnect() {
            _app.TimeUpdater.TickCompleted -= Update;
        }

        public void AddValue(float value) {
            lock (_valuesLock) {                
                _values.Add(value);

                // Drops the oldest value so the buffer holds at most 150 entries between drains.
                if (_values.Count > 150)
                    _values.RemoveAt(0);
            }
        }
        
        private void Update() {
            Options.GraphQualities graphQuality = _app.Options.GraphQuality;

            MainThread.InvokeOrQueue(_name, () => {                
                List<float> localValues = null;
                lock (_valuesLock) {    
                    // Swapping the list reference keeps the lock short; AddValue then fills the
                    // fresh list while this one is processed.
                    localValues = _values;
                    _values = new List<float>();
                }
                
                if (localValues.Count == 0)
                    return;

                // Low gives 38 points, Medium gives 75, and any other setting gives 150.
                int graphLength = graphQuality == Options.GraphQualities.Low ? 38 : (graphQuality == Options.GraphQualities.Medium ? 75 : 150);

                if (!(EquationGraph.Chart is LineChart equationChart))
                    return;

                int lastTick = 0;

                foreach (float value in localValues) {
                    if (_graphTick == 0) {
                        // Trims to graphLength - 1 and pads the front with the oldest value, or
                        // with this value if the list is empty, then appends this value. The list
                        // thus always ends at exactly graphLength; for example, an empty list with
                        // graphLength 38 and value 5 becomes 38 fives.
                        while (_equationGraphValues.Count >= graphLength)
                            _equationGraphValues.RemoveAt(0);

                        while (_equationGraphValues.Count < graphLength - 1)
                            _equationGraphValues.Insert(0, _equationGraphValues.Any() ? _equationGraphValues.First() : value);

                        while (_equationGraphValues.Count < graphLength)
                            _equationGraphValues.Add(value);
                        
                        float minValue = _equationGraphValues.Min();
                        float maxValue = _equationGraphValues.Max();

                        // The range is at least 1 so flat data still gets a band; min 10 and max
                        // 12 give bounds 9.85 and 9.85 + 2.6 = 12.45.
                        float dValue = Math.Max(1f, maxValue - minValue);

                        minValue -= 0.15f;
                        maxValue = minValue + dValue * 1.3f;
                        
                        // When the target minimum rises it moves 15% of the way, otherwise only
                        // 5%, so the lower bound drops slowly.
                        if (_graphNextMinValue == float.MinValue) {
                            _graphNextMinValue = minValue;
                        } else if (_graphNextMinValue < minValue) {
                            _graphNextMinValue = 0.85f * _graphNextMinValue + 0.15f * minValue;
                        } else {
                            _graphNextMinValue = 0.95f * _graphNextMinValue + 0.05f * minValue;
                        }

                        if (_graphNextMaxValue == float.MaxValue) {
                            _graphNextMaxValue = maxValue;
                        } else {
                            _graphNextMaxValue = 0.85f * _graphNextMaxValue + 0.15f * maxValue;    
                        }

                        if (_graphMaxValue == float.MaxValue)
                            _graphMaxValue = _graphNextMaxValue;

                        if (_graphMinValue == float.MinValue)
                            _graphMinValue = _graphNextMinValue;

                        _equationGraphEntries.Clear();

                        foreach (float graphValue in _equationGraphValues) {
                            // Points are clamped to the current bounds, not the newly smoothed
                            // ones.
                            float clampedValue = Math.Max(_graphMinValue, Math.Min(graphValue, _graphMaxValue));
                            _equationGraphEntries.Add(new ChartEntry(clampedValue) { Color = GraphColor });
                        }

                        equationChart.MinValue = _graphMinValue;
                        equationChart.MaxValue = _graphMaxValue;
                        
                        // The chart lags one rebuild behind the smoothed bounds, which the Y
                        // animation below blends toward.
                        _graphMinValue = _graphNextMinValue;
                        _graphMaxValue = _graphNextMaxValue;
                        
                        EquationGraph.InvalidateSurface();
                    }

                    lastTick = _graphTick;
                    
                    _graphTick = (_graphTick + 1) % 5;
                }
                
                // Fraction of the five-value cycle reached (0, 0.2 … 0.8), used to interpolate the
                // animation between rebuilds.
                double deltaTick = lastTick / 5.0;   

                float chartMinValue = equationChart.MinValue;
                float chartMaxValue = equationChart.MaxValue;

                double deltaX = this.EquationGraph.Width / (_equationGraphEntries.Count + 2);
                double minTargetCanvasY = 0.0;
                // At deltaTick 0 this is canvas 0; it then moves toward where the next minimum
                // sits under the current chart range. The maximum below is blended the same way
                // from the full height.
                double minCurrentCanvasY = (_graphNextMinValue - chartMinValue) / (chartMaxValue - chartMinValue) * this.EquationGraph.Height * deltaTick + minTargetCanvasY * (1.0 - deltaTick);
                double maxTargetCanvasY = this.EquationGraph.Height;
                double maxCurrentCanvasY = (_graphNextMaxValue - chartMinValue) / (chartMaxValue - chartMinValue) * this.EquationGraph.Height * deltaTick + maxTargetCanvasY * (1.0 - deltaTick);
                
                // Slightly widens the chart to hide its edges; graphLength 38 gives 41 / 38 ≈
                // 1.079.
                double targetScaleX = (graphLength + 3) / (double)graphLength;
                // Slides the line left by one point spacing across a cycle, centred on the middle
                // of the cycle.
                double targetTranslateX = -1.0f * targetScaleX * deltaX * (deltaTick - 0.5);

                double targetScaleY = this.EquationGraph.Height / (maxCurrentCanvasY - minCurrentCanvasY) * 1.25;
                double targetTranslateY = targetScaleY * ((maxCurrentCanvasY + minCurrentCanvasY) / 2.0 - this.EquationGraph.Height / 2.0);

                // Right after a rebuild the data has shifted by one point, so the view jumps back
                // by deltaX and Y resets before animating again.
                if (lastTick == 0) {
                    EquationGraph.TranslationX += deltaX;
                    EquationGraph.TranslationY = 0;
                    EquationGraph.ScaleY = 1.25;
                }

                // A degenerate height or range gives NaN, so scaling falls back to the default.
                if (double.IsNaN(targetScaleY)) {
                    targetScaleY = 1.25;
                    targetTranslateY = 0.0;
                }
                
                EquationGraph.ScaleXTo(targetScaleX, 100);
                EquationGraph.ScaleYTo(targetScaleY, 100);
                EquationGraph.TranslateTo(targetTranslateX, targetTranslateY, 100, Easing.Linear);
            });
        }

        private void CreateEquationGraph() {
            // The chart keeps a reference to _equationGraphEntries, so Update refilling that list
            // and invalidating the surface changes what is drawn.
            var chart = new LineChart {
                Entries = _equationGraphEntries,
                PointMode = PointMode.None,
                LineMode = LineMode.Straight,
                Margin = 0
            };

            EquationGraph.Chart = chart;
            EquationGraph.Chart.BackgroundColor = SKColors.Transparent;
            EquationGraph.Chart.LabelTextSize = 0;
        }

        public void ClearGraph() {
            lock (_valuesLock) {
                _values.Clear();
            }
            
            // Existing chart entries stay drawn until the next rebuild replaces them.
            _equationGraphValues.Clear();
            _graphTick = 0;
            
            _graphMinValue = float.MinValue;
            _graphMaxValue = float.MaxValue;
            _graphNextMinValue = float.MinValue;
            _graphNextMaxValue = float.MaxValue;
        }

    }
}
