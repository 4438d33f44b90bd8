using ExponentialIdle.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Math;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Graph3DView : ContentView
    {
        //Max amount of points to keep track of
        private const int _maxPoints = 1000;

        //Speed at which to read the device orientation
        private SensorSpeed _orientationSensorSpeed = SensorSpeed.UI;

        private App _app;

        private string _name;
        private float _pan = 0.0f, _tilt = 0.0f;
        private float _scale = 1.0f;

        private List<Vector3> _newPoints = new List<Vector3>();
        private readonly object _newPointsLock = new object();
        private List<Vector3> _points = new List<Vector3>();

        private Vector3 _newTranslation = Vector3.Zero, _translation = Vector3.Zero;

        private double _lastTotalX = 0.0, _lastTotalY = 0.0;

        private int _lastProjectIndex = 0;

        private SkiaSharp.SKMatrix44 _transformation = SkiaSharp.SKMatrix44.CreateIdentity();
        private SkiaSharp.SKPaint _paint = new SkiaSharp.SKPaint()
        {
            Style = SkiaSharp.SKPaintStyle.Stroke,
            StrokeWidth = 6,
            IsAntialias = true,
        };
        #region Initialization instructions
        public Graph3DView()
        {
            InitializeComponent();

            // Register for device oriantation changed
            OrientationSensor.ReadingChanged += OrientationSensorReadingChanged;

            // Toggle orientation monitoring
            try
            {
                // Calling the constructor again toggles monitoring off if it is already running.
                if (OrientationSensor.IsMonitoring)
                    OrientationSensor.Stop();
                else
                    OrientationSensor.Start(_orientationSensorSpeed);
            }
            catch (FeatureNotSupportedException)
            {

            }
            catch (Exception)
            {

            }
        }

        private void OrientationSensorReadingChanged(object sender, OrientationSensorChangedEventArgs e)
        {

        }
        #endregion

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            UpdateTransformation();
        }

        /// <summary>
        /// Initialize the 3D graph by setting app and name, then synchronizing with the game thread.
        /// </summary>
        /// <param name="app">The App reference</param>
        /// <param name="name">What name the graph should synchronize under</param>
        public void Init(App app, string name)
        {
            _app = app;
            _name = name;

            UpdateTransformation();

            _app.TimeUpdater.SynchronizeWithGameThread(
                () =>
                {
                    Update();
                });
        }

        /// <summary>
        /// Connect to the TimeUpdater
        /// </summary>
        public void Connect()
        {
            _app.TimeUpdater.TickCompleted += Update;

            // Forces one update right away instead of waiting for the next tick.
            _app.TimeUpdater.SynchronizeWithGameThread(
                () =>
                {
                    Update();
                });
        }

        /// <summary>
        /// Disconnect from the TimeUpdater
        /// </summary>
        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;
        }


        public void AddValue(Vector3 point)
        {
            AddValue(point, Vector3.Zero);
        }

        /// <summary>
        /// Add a new value to add to the 3D graph, 
        /// must be connected (Connect)
        /// to be able to render anything.
        /// </summary>
        /// <param name="point">3D value to put onto graph</param>
        public void AddValue(Vector3 point, Vector3 translation)
        {
            lock (_newPointsLock)
            {
                _newPoints.Add(point);
                _newTranslation = translation;

                // Caps the pending backlog at 150 by dropping the oldest value when the UI thread
                // falls behind.
                if (_newPoints.Count > 150)
                    _newPoints.RemoveAt(0);
            }
        }

        /// <summary>
        /// Update all of the 3D values
        /// </summary>
        private void Update()
        {
            //Make changes on the UI thread
            MainThread.InvokeOrQueue(_name,
                () =>
                {
                    List<Vector3> newPoints = null;

                    //Grab the new values
                    lock (_newPointsLock)
                    {
                        // Take the whole batch and leave a fresh list, so AddValue can keep adding
                        // while this batch is merged.
                        newPoints = _newPoints;

                        _newPoints = new List<Vector3>();
                        // Read together with the points so the translation matches the batch it
                        // came with.
                        _translation = _newTranslation;
                    }

                    if (newPoints.Count > 0)
                    {
                        _points.AddRange(newPoints);

                        // Segments start at multiples of 3 (start, two controls, end), so only
                        // indices with i % 3 == 1 close a control-end-control triple. Indices
                        // below _lastProjectIndex were already adjusted and must not be shifted
                        // again.
                        for (int i = Max(3, _lastProjectIndex); i < _points.Count; i++)
                        {
                            if (i % 3 == 1)
                            {
                                // Make the shared segment end p[i-1] the midpoint of its two
                                // neighbouring control points, so adjacent cubic curves join
                                // without a kink. Example: (0,0,0), (1,0,0), (4,0,0) gives middle
                                // (1,0,0), moving the neighbours to (-1,0,0) and (3,0,0), whose
                                // midpoint is (1,0,0).
                                Vector3 middle = 0.5f * (_points[i - 2] + _points[i]) - _points[i - 1];

                                _points[i - 2] -= middle;
                                // (i - 1) return to fix position
                                _points[i] -= middle;
                            }
                        }

                        _lastProjectIndex = _points.Count;

                        while (_points.Count > _maxPoints)
                        {
                            // Trimming in steps of 3 keeps every index on the same i % 3 phase, so
                            // segment boundaries and the smoothed triples stay aligned.
                            _lastProjectIndex -= 3; // _points.RemoveRange(0, 3) changes _points[i] to _points[i - 3]

                            _points.RemoveRange(0, 3);
                        }

                        //Invalidates the surface so the view can be updated
                        Graph3D.InvalidateSurface();
                    }
                });
        }

        /// <summary>
        /// Event handler for painting the background odf the graph
        /// </summary>
        /// <param name="sender">What called the function</param>
        /// <param name="e">SKPaintSurfaceEventArgs</param>
        private void OnPaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            SkiaSharp.SKImageInfo info = e.Info;
            SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear();

            List<ProjectedPoint> projected =
                _points.Select((v) => ProjectPoint(v, info)).ToList();

            int i = 0;
            // Opacity interpolation
            float maxPoints = _maxPoints;
            // Alpha is lowerOpacity + i / 1000, so the newest segment is near full opacity and
            // older ones fade toward 0. Example: with 400 points, the oldest segment has alpha 0.6
            // (153).
            float lowerOpacity = 1.0f - _points.Count / maxPoints;

            // When the list is empty these stay at their extremes, but the normalization still
            // comes out as 1 and nothing is drawn.
            float minDepth = float.MaxValue;
            float maxDepth = float.MinValue;

            for (int k = 0; k < projected.Count; k++)
            {
                minDepth = Min(minDepth, projected[k].depth);
                maxDepth = Max(maxDepth, projected[k].depth);
            }

            // Max(1, ...) avoids dividing by zero when all depths are equal, and it never
            // stretches a depth range smaller than 1.
            float normalization = 1.0f / Max(1f, maxDepth - minDepth);

            while (i + 3 < _points.Count)
            {
                using (SkiaSharp.SKPath path = new SkiaSharp.SKPath())
                {
                    path.MoveTo(projected[i].point);

                    path.CubicTo(
                        projected[i + 1].point, projected[i + 2].point, projected[i + 3].point
                    );

                    // Maps depth into 0.5..1, so grey runs from 64 for the nearest to 128 for the
                    // deepest.
                    float depth = 0.5f + 0.5f * (projected[i + 1].depth - minDepth) * normalization;
                    byte colorGrey = (byte)(128 * depth),
                    colorOpacity = (byte)(255 * (lowerOpacity + i / maxPoints));

                    _paint.Color = new SkiaSharp.SKColor(colorGrey, colorGrey, colorGrey, colorOpacity);

                    canvas.DrawPath(path, _paint);

                    i += 3; // Make sure that the next segment starts at the end point of this segment
                }
            }

            // After the loop, i is the end of the last full curve. One or two leftover points are
            // drawn here, and none are left when i is the last index.
            if (i == projected.Count - 2)
            {
                // DrawLine does not need to create a SKPath to render. It can just render the two points
                _paint.Color = new SkiaSharp.SKColor(128, 128, 128, 255);

                canvas.DrawLine(projected[i].point, projected[i + 1].point, _paint);
            }
            else if (i == projected.Count - 3)
            {
                // In the unoptimal case where we have three points to plot but they can't happen inside a cubic Bezier curve, use a special case
                using (SkiaSharp.SKPath path = new SkiaSharp.SKPath())
                {
                    path.MoveTo(projected[i].point);

                    // With only two points after the start, the end point also serves as the
                    // second control point.
                    path.CubicTo(projected[i + 1].point, projected[i + 2].point, projected[i + 2].point);
                    _paint.Color = new SkiaSharp.SKColor(128, 128, 128, 255);

                    canvas.DrawPath(path, _paint);
                }
            }

            // The last two points are white because it is the most recent data
            if (projected.Count >= 2)
            {
                _paint.Color = new SkiaSharp.SKColor(255, 255, 255, 255);

                canvas.DrawLine(projected[projected.Count - 2].point, projected[projected.Count - 1].point, _paint);
            }
        }


        #region Gesture Events
        public void ClearGraph()
        {
            MainThread.InvokeOrQueue("Graph3DClear", () =>
            {
                _pan = 0.0f;
                _tilt = 0.0f;
                _scale = 1.0f;

                lock (_newPointsLock)
                    _newPoints.Clear();
                _points.Clear();

                _translation = Vector3.Zero;
                _newTranslation = Vector3.Zero;

                // Restarts smoothing from index 3 for the next points.
                _lastProjectIndex = 0;

                UpdateTransformation();
            });
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            _scale *= (float)e.Scale;
            // Keeps the zoom within 0.1× to 10×. e.Scale is a per-update ratio, so it is
            // multiplied in.
            _scale = Max(0.1f, Min(_scale, 10.0f));

            UpdateTransformation();
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Sometimes, the starting location of a pan gesture is reported as the end location
            if (e.StatusType == GestureStatus.Running
                && Abs(e.TotalX - _lastTotalX) < 20 && Abs(e.TotalY - _lastTotalY) < 20)
            {
                // When the tilt is beyond ±90° the view is upside down, so horizontal drags must
                // turn the other way.
                double hemisphere = PI / 2; // exluding 90 degrees and 270 degrees (inclusive)
                int flip = (_tilt < hemisphere && _tilt > -hemisphere) ? 1 : -1;
                // 0.01 rad per unit, so a 100-unit drag turns about one radian.
                _pan += flip * 0.01f * (float)(e.TotalX - _lastTotalX);
                _tilt -= 0.01f * (float)(e.TotalY - _lastTotalY);

                // 0 <= _pan < 2 * PI
                if (_pan < 0)
                    _pan += 2 * (float)PI;
                else if (_pan > 2 * PI)
                    _pan -= 2 * (float)PI;

                // -PI / 2 <= tilt < 3 * PI / 2
                if (_tilt < -PI / 2)
                    _tilt += 2 * (float)PI;
                else if (_tilt > 3 * PI / 2)
                    _tilt -= 2 * (float)PI;

                UpdateTransformation();
            }

            _lastTotalX = e.TotalX;
            _lastTotalY = e.TotalY;
        }
        #endregion

        #region 3D Mathematics
        /// <summary>
        /// Update the transformation matrix 
        /// </summary>
        private void UpdateTransformation()
        {
            SkiaSharp.SKMatrix44 rotatePan = SkiaSharp.SKMatrix44.CreateRotation(0, 1, 0, _pan);
            SkiaSharp.SKMatrix44 rotateTilt = SkiaSharp.SKMatrix44.CreateRotation(1, 0, 0, _tilt);

            // Pan rotates about the y axis first and tilt about the x axis second, then a uniform
            // scale is applied.
            rotatePan.PostConcat(rotateTilt);

            // The scale depends on Width, which is why a size change recomputes the
            // transformation.
            float s = (float)(_scale * Width / AppServices.Instance.UI.Scale); // Graph renders bigger on different display densities
            rotatePan.PostScale(s, s, s);

            _transformation = rotatePan;
        }

        /// <summary>
        /// Function to project from 3D to 2D
        /// </summary>
        /// <param name="point">Vector3 to convert from 3D to 2D</param>
        /// <param name="info">SKImageInfo containing the dimensions of the screen</param>
        /// <returns></returns>
        private ProjectedPoint ProjectPoint(Vector3 point, SkiaSharp.SKImageInfo info)
        {
            float[] projected = _transformation.MapScalars(
                (float)(point.x + _translation.x), 
                (float)(point.y + _translation.y), 
                (float)(point.z + _translation.z), 
                1.0f
            );

            // Centres the origin on the canvas in pixels. The transformed z is kept only for
            // shading.
            return new ProjectedPoint(new SkiaSharp.SKPoint(projected[0] + info.Width / 2, projected[1] + info.Height / 2), projected[2]);
        }

        private class ProjectedPoint
        {
            public SkiaSharp.SKPoint point;
            public float depth;

            public ProjectedPoint(SkiaSharp.SKPoint point, float depth)
            {
                this.point = point;
                this.depth = depth;
            }
        }
        #endregion
    }
}
