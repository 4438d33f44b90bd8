// Stand-in for Microcharts' charts: a line chart holding its entries and bounds, drawn as straight
// lines between its entries on the chart view's canvas.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;

namespace Microcharts
{
    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public enum LineMode
    {
        None,
        Straight,
        Spline
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public float LabelTextSize { get; set; } = 16;
        public float Margin { get; set; } = 20;
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public class LineChart : Chart
    {
        float? _minValue;
        float? _maxValue;

        public PointMode PointMode { get; set; } = PointMode.Circle;
        public LineMode LineMode { get; set; } = LineMode.Spline;

        /// <summary>
        /// The bounds of the value axis: as set, or else those of the entries and zero.
        /// </summary>
        public float MinValue
        {
            get => _minValue ?? Entries.Select(e => e.Value).Append(0).Min();
            set => _minValue = value;
        }

        public float MaxValue
        {
            get => _maxValue ?? Entries.Select(e => e.Value).Append(0).Max();
            set => _maxValue = value;
        }

        /// <summary>
        /// Unlike Microcharts, whose LineChart curves the line for LineMode.Spline and draws a mark
        /// at each entry as PointMode sets, this stub draws only straight segments, each in the
        /// color of its later entry, and ignores PointMode.
        /// </summary>
        protected override void DrawContent(SKCanvas canvas, int width, int height)
        {
            List<ChartEntry> entries = Entries.ToList();
            if (LineMode == LineMode.None || entries.Count < 2)
                return;

            float min = MinValue;
            float range = MaxValue - min;
            float step = (width - 2 * Margin) / (entries.Count - 1);
            SKPoint Point(int i) => new SKPoint(Margin + i * step,
                height - Margin - (range > 0 ? (entries[i].Value - min) / range : 0.5f) * (height - 2 * Margin));

            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 3 })
            {
                for (int i = 1; i < entries.Count; i++)
                {
                    paint.Color = entries[i].Color;
                    canvas.DrawLine(Point(i - 1), Point(i), paint);
                }
            }
        }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView), null,
                propertyChanged: (b, o, n) => ((ChartView)b).InvalidateSurface());

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            Chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
            base.OnPaintSurface(e);
        }
    }
}
