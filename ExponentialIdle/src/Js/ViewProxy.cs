/*
 * Exposes a Xamarin.Forms view to scripts run by Jint, through lower-case properties typed as
 * object plus animation methods. Each property is a UIProperty built in InitializeImpl from the
 * construction parameters. A getter lambda reads the view, and optional hooks write, convert or
 * check the value. Work is deferred into two queues drained by the host. Model actions, such as
 * script callbacks for size changes and touches, run in UpdateScriptToModel. UI actions, such as
 * starting animations, run in UpdateModelToUI. View must be assigned before Initialize, because
 * the properties and the SizeChanged hook read it.
 */
using Jint.Native.Function;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Base for every scripted view wrapper. Subclasses supply the View and may add properties by
    /// overriding InitializeImpl.
    /// </summary>
    public abstract class ViewProxy
    {
        /// <summary>
        /// Set only through Parent, which refuses a second parent and self-parenting.
        /// </summary>
        private ViewProxy _parent;

        /// <summary>
        /// One counter feeds both the fixed animation ids and anonymous RegisterForTemporaryUI
        /// calls, so a queued action never takes another's key. _temporaryModelActionId does the
        /// same for the model queue.
        /// </summary>
        private long _temporaryUIActionId;
        private long _temporaryModelActionId;

        /// <summary>
        /// Created on the first assignment to onTouched by EnsureTouchExists, and attached to View
        /// once.
        /// </summary>
        private TouchEffect _touchEffect;

        /// <summary>
        /// A subclass that sets this to false makes every assignment to Parent throw, including
        /// assigning null.
        /// </summary>
        protected bool CanHaveParent { get; set; } = true;

        private UIProperty<double> _anchorX;
        private UIProperty<double> _anchorY;
        private UIProperty<ColorProxy> _backgroundColor;
        private UIProperty<bool> _inputTransparent;
        private UIProperty<bool> _isEnabled;
        private UIProperty<bool> _isVisible;
        private UIProperty<ThicknessProxy> _margin;
        private UIProperty<double> _opacity;
        private UIProperty<LayoutOptionsProxy> _horizontalOptions;
        private UIProperty<LayoutOptionsProxy> _verticalOptions;
        private UIProperty<double> _width;
        private UIProperty<double> _height;
        private UIProperty<double> _widthRequest;
        private UIProperty<double> _heightRequest;
        private UIProperty<double> _minimumWidthRequest;
        private UIProperty<double> _minimumHeightRequest;
        private UIProperty<double> _rotation;
        private UIProperty<double> _rotationX;
        private UIProperty<double> _rotationY;
        private UIProperty<double> _scale;
        private UIProperty<double> _scaleX;
        private UIProperty<double> _scaleY;
        private UIProperty<double> _translationX;
        private UIProperty<double> _translationY;
        private UIProperty<double> _x;
        private UIProperty<double> _y;
        private UIProperty<int> _row;
        private UIProperty<int> _column;
        /// <summary>
        /// Read again when the queued action runs, so the handler in place at that moment is
        /// called, not the one present when the size changed.
        /// </summary>
        private UIProperty<Action> _onSizeChanged;
        private UIProperty<Action<TouchEventProxy>> _onTouched;

        /// <summary>
        /// Supplies the Context that CreateAction passes on to FunctionCallHelper.
        /// </summary>
        internal Services Services { get; set; }
        /// <summary>
        /// The wrapped control. Every getter and setter lambda, animation and touch effect works on
        /// it.
        /// </summary>
        internal Xamarin.Forms.View View { get; set; }

        /// <summary>
        /// A parent can be attached once and then only cleared. A view with no parent accepts any
        /// value but itself. A view that has one accepts only null, so moving a view means setting
        /// null first, then the new parent.
        /// </summary>
        internal ViewProxy Parent
        {
            get => _parent;
            set
            {
                if (!CanHaveParent)
                {
                    ExceptionHelper.Throw("This object cannot have a parent.");
                }
                // Null is always let through here, so detaching never fails on the self check.
                if (value == null || _parent == null)
                {
                    if (value == this)
                    {
                        ExceptionHelper.Throw("The view cannot be its own parent.");
                    }
                    _parent = value;
                }
                else
                {
                    ExceptionHelper.Throw("The view already has a parent.");
                }
            }
        }

        /// <summary>
        /// Shortcuts to the app-wide UI scale and font scale, read fresh on every access, for
        /// subclasses.
        /// </summary>
        protected double UIScale => AppServices.Instance.UI.Scale;
        protected double UIFontScale => AppServices.Instance.UI.FontScale;

        /// <summary>
        /// Script-facing properties are typed as object so they can accept raw script values. Each
        /// one only forwards to its UIProperty, where conversion and checks happen.
        /// </summary>
        public object anchorX
        {
            get => _anchorX.Get();
            set => _anchorX.Set(value);
        }

        public object anchorY
        {
            get => _anchorY.Get();
            set => _anchorY.Set(value);
        }

        public object backgroundColor
        {
            get => _backgroundColor.Get();
            set => _backgroundColor.Set(value);
        }

        public object inputTransparent
        {
            get => _inputTransparent.Get();
            set => _inputTransparent.Set(value);
        }

        public object isEnabled
        {
            get => _isEnabled.Get();
            set => _isEnabled.Set(value);
        }

        public object isVisible
        {
            get => _isVisible.Get();
            set => _isVisible.Set(value);
        }

        public object margin
        {
            get => _margin.Get();
            set => _margin.Set(value);
        }

        public object opacity
        {
            get => _opacity.Get();
            set => _opacity.Set(value);
        }

        public object horizontalOptions
        {
            get => _horizontalOptions.Get();
            set => _horizontalOptions.Set(value);
        }

        public object verticalOptions
        {
            get => _verticalOptions.Get();
            set => _verticalOptions.Set(value);
        }

        public object width
        {
            get => _width.Get();
            set => _width.Set(value);
        }

        public object height
        {
            get => _height.Get();
            set => _height.Set(value);
        }

        public object widthRequest
        {
            get => _widthRequest.Get();
            set => _widthRequest.Set(value);
        }

        public object heightRequest
        {
            get => _heightRequest.Get();
            set => _heightRequest.Set(value);
        }

        public object minimumWidthRequest
        {
            get => _minimumWidthRequest.Get();
            set => _minimumWidthRequest.Set(value);
        }

        public object minimumHeightRequest
        {
            get => _minimumHeightRequest.Get();
            set => _minimumHeightRequest.Set(value);
        }

        public object rotation
        {
            get => _rotation.Get();
            set => _rotation.Set(value);
        }

        public object rotationX
        {
            get => _rotationX.Get();
            set => _rotationX.Set(value);
        }

        public object rotationY
        {
            get => _rotationY.Get();
            set => _rotationY.Set(value);
        }

        public object scale
        {
            get => _scale.Get();
            set => _scale.Set(value);
        }

        public object scaleX
        {
            get => _scaleX.Get();
            set => _scaleX.Set(value);
        }

        public object scaleY
        {
            get => _scaleY.Get();
            set => _scaleY.Set(value);
        }

        public object translationX
        {
            get => _translationX.Get();
            set => _translationX.Set(value);
        }

        public object translationY
        {
            get => _translationY.Get();
            set => _translationY.Set(value);
        }

        public object x
        {
            get => _x.Get();
            set => _x.Set(value);
        }

        public object y
        {
            get => _y.Get();
            set => _y.Set(value);
        }

        public object row
        {
            get => _row.Get();
            set => _row.Set(value);
        }

        public object column
        {
            get => _column.Get();
            set => _column.Set(value);
        }

        public object onSizeChanged
        {
            get => _onSizeChanged.Get();
            set => _onSizeChanged.Set(value);
        }

        public object onTouched
        {
            get => _onTouched.Get();
            set => _onTouched.Set(value);
        }

        /// <summary>
        /// Named values kept per view by SetDefaultValue and read back by TryGetDefaultValue.
        /// Setting a name again overwrites it.
        /// </summary>
        private Dictionary<string, object> _defaultValues = new Dictionary<string, object>();
        /// <summary>
        /// Model actions keyed by id. The keyed dictionary lets a later registration replace a
        /// pending one with the same id.
        /// </summary>
        private Dictionary<long, Action> _temporaryModelActions = new Dictionary<long, Action>();
        private Dictionary<string, Action> _permanentModelActions = new Dictionary<string, Action>();
        private Dictionary<long, Action> _temporaryUIActions = new Dictionary<long, Action>();

        protected ViewProxy()
        {
        }

        /// <summary>
        /// Must run once after View is set. The SizeChanged hook is added after InitializeImpl so
        /// that the _width, _height, _x and _y properties it refreshes already exist.
        /// </summary>
        internal void Initialize(IDictionary<string, object> parameters)
        {
            AssertionHelper.AssertNotNull("Contruction parameters", parameters);

            InitializeImpl(parameters);

            // Sizes are refetched straight away inside the event. The script callback is only
            // queued, so it runs in the next UpdateScriptToModel instead of inside the layout
            // pass.
            View.SizeChanged += (s, e) =>
            {
                FetchSizes();
                RegisterForTemporaryModel(() => _onSizeChanged.Get()?.Invoke());
            };
        }

        /// <summary>
        /// Each property gets, in order, the parameter dictionary, its name, a getter over View, an
        /// optional setter, an optional conversion hook and an optional check. The
        /// unknown-parameter check runs at the end of this method. An override therefore has to
        /// take its own keys out of parameters before calling this base version, or they are
        /// reported as unknown.
        /// </summary>
        internal virtual void InitializeImpl(IDictionary<string, object> parameters)
        {
            _isEnabled = new UIProperty<bool>(this, parameters, nameof(isEnabled),
                () => View.IsEnabled,
                v => View.IsEnabled = v,
                null,
                null);
            _isVisible = new UIProperty<bool>(this, parameters, nameof(isVisible),
                () => View.IsVisible,
                v => View.IsVisible = v,
                null,
                null);
            _inputTransparent = new UIProperty<bool>(this, parameters, nameof(inputTransparent),
                () => View.InputTransparent,
                v => View.InputTransparent = v,
                null,
                null);
            _margin = new UIProperty<ThicknessProxy>(this, parameters, nameof(margin),
                () => ThicknessProxy.From(View.Margin),
                v =>
                {
                    // A null margin is rejected here, before ToThickness would be called on it.
                    AssertionHelper.AssertNotNull(nameof(margin), v);
                    View.Margin = v.ToThickness();
                },
                null,
                null);
            _horizontalOptions = new UIProperty<LayoutOptionsProxy>(this, parameters, nameof(horizontalOptions),
                () => LayoutOptionsProxy.From(View.HorizontalOptions),
                v => View.HorizontalOptions = v.LayoutOptions,
                null,
                null);
            _verticalOptions = new UIProperty<LayoutOptionsProxy>(this, parameters, nameof(verticalOptions),
                () => LayoutOptionsProxy.From(View.VerticalOptions),
                v => View.VerticalOptions = v.LayoutOptions,
                null,
                null);
            // The check restricts opacity to the 0 to 1 range through AssertRange.
            _opacity = new UIProperty<double>(this, parameters, nameof(opacity),
                () => View.Opacity,
                v => View.Opacity = v,
                null,
                v => AssertionHelper.AssertRange(v, 0, 1));
            // The colour proxy applies itself through SetBinding on BackgroundColorProperty rather
            // than by assigning View.BackgroundColor.
            _backgroundColor = new UIProperty<ColorProxy>(this, parameters, nameof(backgroundColor),
                () => ColorProxy.From(View.BackgroundColor),
                v => v.SetBinding(View, VisualElement.BackgroundColorProperty),
                null,
                null);
            // width, height, x and y have no setter, and their check always throws
            // ThrowErrorPropertyModified, so scripts can only read them. FetchSizes refreshes
            // them.
            _width = new UIProperty<double>(this, parameters, nameof(width),
                () => View.Width,
                null,
                null,
                v => ExceptionHelper.ThrowErrorPropertyModified());
            _height = new UIProperty<double>(this, parameters, nameof(height),
                () => View.Height,
                null,
                null,
                v => ExceptionHelper.ThrowErrorPropertyModified());
            // Size requests must be at least 0, checked with AssertGE.
            _widthRequest = new UIProperty<double>(this, parameters, nameof(widthRequest),
                () => View.WidthRequest,
                v => View.WidthRequest = v,
                null,
                v => AssertionHelper.AssertGE(v, 0));
            _heightRequest = new UIProperty<double>(this, parameters, nameof(heightRequest),
                () => View.HeightRequest,
                v => View.HeightRequest = v,
                null,
                v => AssertionHelper.AssertGE(v, 0));
            _minimumWidthRequest = new UIProperty<double>(this, parameters, nameof(minimumWidthRequest),
                () => View.MinimumWidthRequest,
                v => View.MinimumWidthRequest = v,
                null,
                v => AssertionHelper.AssertGE(v, 0));
            _minimumHeightRequest = new UIProperty<double>(this, parameters, nameof(minimumHeightRequest),
                () => View.MinimumHeightRequest,
                v => View.MinimumHeightRequest = v,
                null,
                v => AssertionHelper.AssertGE(v, 0));
            _rotation = new UIProperty<double>(this, parameters, nameof(rotation),
                () => View.Rotation,
                v => View.Rotation = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _rotationX = new UIProperty<double>(this, parameters, nameof(rotationX),
                () => View.RotationX,
                v => View.RotationX = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _rotationY = new UIProperty<double>(this, parameters, nameof(rotationY),
                () => View.RotationY,
                v => View.RotationY = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _scale = new UIProperty<double>(this, parameters, nameof(scale),
                () => View.Scale,
                v => View.Scale = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _scaleX = new UIProperty<double>(this, parameters, nameof(scaleX),
                () => View.ScaleX,
                v => View.ScaleX = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _scaleY = new UIProperty<double>(this, parameters, nameof(scaleY),
                () => View.ScaleY,
                v => View.ScaleY = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _translationX = new UIProperty<double>(this, parameters, nameof(translationX),
                () => View.TranslationX,
                v => View.TranslationX = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _translationY = new UIProperty<double>(this, parameters, nameof(translationY),
                () => View.TranslationY,
                v => View.TranslationY = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _anchorX = new UIProperty<double>(this, parameters, nameof(anchorX),
                () => View.AnchorX,
                v => View.AnchorX = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _anchorY = new UIProperty<double>(this, parameters, nameof(anchorY),
                () => View.AnchorY,
                v => View.AnchorY = v,
                null,
                v => AssertionHelper.AssertNumber(v));
            _x = new UIProperty<double>(this, parameters, nameof(x),
                () => View.X,
                null,
                null,
                v => ExceptionHelper.ThrowErrorPropertyModified());
            _y = new UIProperty<double>(this, parameters, nameof(y),
                () => View.Y,
                null,
                null,
                v => ExceptionHelper.ThrowErrorPropertyModified());
            // row and column have no getter or setter on View. Script numbers arrive as double, so
            // TryConvertToInt32 turns them into int before AssertRange(v, 0, 64) checks them.
            _row = new UIProperty<int>(this, parameters, nameof(row),
                null,
                null,
                TryConvertToInt32,
                v => AssertionHelper.AssertRange(v, 0, 64));
            _column = new UIProperty<int>(this, parameters, nameof(column),
                null,
                null,
                TryConvertToInt32,
                v => AssertionHelper.AssertRange(v, 0, 64));
            _onSizeChanged = new UIProperty<Action>(this, parameters, nameof(onSizeChanged),
                null,
                null,
                null,
                null);
            // EnsureTouchExists runs as the conversion hook, so assigning any onTouched value
            // attaches the touch effect as a side effect.
            _onTouched = new UIProperty<Action<TouchEventProxy>>(this, parameters, nameof(onTouched),
                null,
                null,
                EnsureTouchExists,
                null);

            // Every animation kind takes a fixed id from the UI counter, once per view. Calling
            // the same kind again before the UI pass overwrites the pending start instead of
            // queueing a second one.
            _fadeAnimation = new Animation(AllocateTemporaryUIActionId(), "fade");
            _relScaleAnimation = new Animation(AllocateTemporaryUIActionId(), "relScale");
            _scaleAnimation = new Animation(AllocateTemporaryUIActionId(), "scale");
            _scaleXAnimation = new Animation(AllocateTemporaryUIActionId(), "scaleX");
            _scaleYAnimation = new Animation(AllocateTemporaryUIActionId(), "scaleY");
            _relRotateAnimation = new Animation(AllocateTemporaryUIActionId(), "relRotate");
            _rotateAnimation = new Animation(AllocateTemporaryUIActionId(), "rotate");
            _rotateXAnimation = new Animation(AllocateTemporaryUIActionId(), "rotateX");
            _rotateYAnimation = new Animation(AllocateTemporaryUIActionId(), "rotateY");
            _translateXAnimation = new Animation(AllocateTemporaryUIActionId(), "translateX");
            _translateYAnimation = new Animation(AllocateTemporaryUIActionId(), "translateY");

            // If any parameter entry is still present here, construction fails and names the first
            // leftover key.
            if (parameters.Count > 0)
            {
                ExceptionHelper.Throw($"Unknown parameter: {parameters.First().Key}.");
            }
        }

        /// <summary>
        /// Identifies one kind of animation. Id is the key in the UI action queue, and Name is the
        /// handle passed to Commit and AbortAnimation.
        /// </summary>
        protected struct Animation
        {
            public long Id { get; private set; }
            public string Name { get; private set; }

            public Xamarin.Forms.Animation Instance { get; set; }

            public Animation(long id, string name)
            {
                Id = id;
                Name = name;
                Instance = null;
            }
        }

        private Animation _fadeAnimation;
        private Animation _relScaleAnimation;
        private Animation _scaleAnimation;
        private Animation _scaleXAnimation;
        private Animation _scaleYAnimation;
        private Animation _relRotateAnimation;
        private Animation _rotateAnimation;
        private Animation _rotateXAnimation;
        private Animation _rotateYAnimation;
        private Animation _translateXAnimation;
        private Animation _translateYAnimation;

        /// <summary>
        /// Overloads without an easing argument use EasingProxy.LINEAR.
        /// </summary>
        public void fadeTo(double value, uint length)
        {
            fadeTo(value, length, EasingProxy.LINEAR);
        }

        /// <summary>
        /// Opacity moves from the value read at call time to the target. After each tick the
        /// opacity property is refetched so script reads follow the animation.
        /// </summary>
        public void fadeTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_fadeAnimation, v =>
            {
                View.Opacity = v;
                _opacity.FetchValue();
            }, View.Opacity, value, length, easing);
        }

        public void relScaleTo(double value, uint length)
        {
            relScaleTo(value, length, EasingProxy.LINEAR);
        }

        /// <summary>
        /// The target is computed when the script calls, not when the queued start runs. With Scale
        /// 2, relScaleTo(1.5, …) animates 2 to 3. Two relScaleTo(2, …) calls before one UI pass
        /// both read Scale 2, and the second replaces the first, so the result is 4, not 8.
        /// </summary>
        public void relScaleTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_relScaleAnimation, v =>
            {
                View.Scale = v;
                _scale.FetchValue();
            }, View.Scale, View.Scale * value, length, easing);
        }

        public void scaleTo(double value, uint length)
        {
            scaleTo(value, length, EasingProxy.LINEAR);
        }

        public void scaleTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_scaleAnimation, v =>
            {
                View.Scale = v;
                _scale.FetchValue();
            }, View.Scale, value, length, easing);
        }

        public void scaleXTo(double value, uint length)
        {
            scaleXTo(value, length, EasingProxy.LINEAR);
        }

        public void scaleXTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_scaleXAnimation, v =>
            {
                View.ScaleX = v;
                _scaleX.FetchValue();
            }, View.ScaleX, value, length, easing);
        }

        public void scaleYTo(double value, uint length)
        {
            scaleYTo(value, length, EasingProxy.LINEAR);
        }

        public void scaleYTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_scaleYAnimation, v =>
            {
                View.ScaleY = v;
                _scaleY.FetchValue();
            }, View.ScaleY, value, length, easing);
        }

        public void relRotateTo(double value, uint length)
        {
            relRotateTo(value, length, EasingProxy.LINEAR);
        }

        /// <summary>
        /// Adds to the rotation read at call time. Rotation 30 with relRotateTo(90, …) animates 30
        /// to 120. As with relScaleTo, repeated calls within one pass do not add up.
        /// </summary>
        public void relRotateTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_relRotateAnimation, v =>
            {
                View.Rotation = v;
                _rotation.FetchValue();
            }, View.Rotation, View.Rotation + value, length, easing);
        }

        public void rotateTo(double value, uint length)
        {
            rotateTo(value, length, EasingProxy.LINEAR);
        }

        public void rotateTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_rotateAnimation, v =>
            {
                View.Rotation = v;
                _rotation.FetchValue();
            }, View.Rotation, value, length, easing);
        }

        public void rotateXTo(double value, uint length)
        {
            rotateXTo(value, length, EasingProxy.LINEAR);
        }

        public void rotateXTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_rotateXAnimation, v =>
            {
                View.RotationX = v;
                _rotationX.FetchValue();
            }, View.RotationX, value, length, easing);
        }

        public void rotateYTo(double value, uint length)
        {
            rotateYTo(value, length, EasingProxy.LINEAR);
        }

        public void rotateYTo(double value, uint length, EasingProxy easing)
        {
            AnimateTo(_rotateYAnimation, v =>
            {
                View.RotationY = v;
                _rotationY.FetchValue();
            }, View.RotationY, value, length, easing);
        }

        public void translateTo(double valueX, double valueY, uint length)
        {
            translateTo(valueX, valueY, length, EasingProxy.LINEAR);
        }

        /// <summary>
        /// X and Y run as two animations with their own ids and names. Each call restarts both, and
        /// they share length and easing.
        /// </summary>
        public void translateTo(double valueX, double valueY, uint length, EasingProxy easing)
        {
            AnimateTo(_translateXAnimation, v =>
            {
                View.TranslationX = v;
                _translationX.FetchValue();
            }, View.TranslationX, valueX, length, easing);
            AnimateTo(_translateYAnimation, v =>
            {
                View.TranslationY = v;
                _translationY.FetchValue();
            }, View.TranslationY, valueY, length, easing);
        }

        /// <summary>
        /// Only queues the start. It runs in the next UpdateModelToUI, replacing any pending start
        /// for this animation id. When it runs, it aborts the running animation with the same name
        /// and commits a new one from initialValue to targetValue. A null easing throws at once,
        /// before anything is queued.
        /// </summary>
        protected void AnimateTo(Animation animation, Action<double> setterOnTick, double initialValue, double targetValue, uint length, EasingProxy easing)
        {
            AssertionHelper.AssertNotNull(nameof(easing), easing);

            RegisterForTemporaryUILast(animation.Id, () =>
            {
                View.AbortAnimation(animation.Name);
                animation.Instance = new Xamarin.Forms.Animation(setterOnTick, initialValue, targetValue);
                animation.Instance.Commit(View, animation.Name, length: length, easing: easing.Easing);
            });
        }

        /// <summary>
        /// Passes construction of a script callback for key to FunctionCallHelper, with this view's
        /// script context.
        /// </summary>
        internal void CreateAction<T>(string key, object value, Action<object> setValue)
        {
            FunctionCallHelper.CreateAction<T>(Services.Context, key, value, setValue);
        }

        /// <summary>
        /// The setter casts the value to the property's type; a value of another type becomes a
        /// script error naming both types.
        /// </summary>
        internal void CreateSetter<T>(string key, object value, Action<object> setValue)
        {
            try
            {
                setValue(value);
            }
            catch (InvalidCastException)
            {
                ExceptionHelper.Throw(key + ": Expected type: " + CSharpRepresentation.Get(typeof(T)) + ". Actual type: " + CSharpRepresentation.Get(value));
            }
        }

        /// <summary>
        /// Uses object as the expected type, so a failing cast inside setValue reports the expected
        /// type as object.
        /// </summary>
        internal void CreateSetter(string key, object value, Action<object> setValue)
        {
            CreateSetter<object>(key, value, setValue);
        }

        /// <summary>
        /// Script numbers arrive as double. Those in range are cast to int, which cuts toward zero:
        /// 2.7 becomes 2, and -1.5 becomes -1. NaN, infinities and values beyond the int range
        /// throw. Non-double values come back unchanged for later checks to handle.
        /// </summary>
        protected object TryConvertToInt32(object value)
        {
            if (value is double double_value)
            {
                if (double_value > int.MaxValue || double_value < int.MinValue || double.IsNaN(double_value))
                {
                    throw new Exception("Cannot convert to Int32.");
                }
                return (int)(double_value);
            }
            return value;
        }

        /// <summary>
        /// Same pattern as TryConvertToInt32 for float. In-range doubles are narrowed to the
        /// nearest float, and NaN, infinities and values beyond the float range throw.
        /// </summary>
        protected object TryConvertToFloat(object value)
        {
            if (value is double double_value)
            {
                if (double_value > float.MaxValue || double_value < float.MinValue || double.IsNaN(double_value))
                {
                    throw new Exception("Cannot convert to Single.");
                }
                return (float)(double_value);
            }
            return value;
        }

        internal void SetDefaultValue(string name, object value)
        {
            _defaultValues[name] = value;
        }

        internal bool TryGetDefaultValue(string name, out object defaultValue)
        {
            return _defaultValues.TryGetValue(name, out defaultValue);
        }

        /// <summary>
        /// Reserves an id for later use with the First or Last registration methods.
        /// </summary>
        internal long AllocateTemporaryModelActionId()
        {
            return _temporaryModelActionId++;
        }

        /// <summary>
        /// Keeps the earliest action for an id. If id 5 is queued with A and then B before a model
        /// pass, A runs.
        /// </summary>
        internal void RegisterForTemporaryModelFirst(long id, Action action)
        {
            lock (_temporaryModelActions)
            {
                if (!_temporaryModelActions.ContainsKey(id))
                {
                    _temporaryModelActions[id] = action;
                }
            }
        }

        /// <summary>
        /// Keeps the latest action for an id. A followed by B for id 5 runs B.
        /// </summary>
        internal void RegisterForTemporaryModelLast(long id, Action action)
        {
            lock (_temporaryModelActions)
            {
                _temporaryModelActions[id] = action;
            }
        }

        /// <summary>
        /// Each call takes a fresh id, so every action queued this way runs, one per registration.
        /// </summary>
        internal void RegisterForTemporaryModel(Action action)
        {
            lock (_temporaryModelActions)
            {
                _temporaryModelActions[_temporaryModelActionId++] = action;
            }
        }

        internal long AllocateTemporaryUIActionId()
        {
            return _temporaryUIActionId++;
        }

        /// <summary>
        /// UI counterpart of RegisterForTemporaryModelFirst: the first action queued for an id wins
        /// until the next UI pass.
        /// </summary>
        internal void RegisterForTemporaryUIFirst(long id, Action action)
        {
            lock (_temporaryUIActions)
            {
                if (!_temporaryUIActions.ContainsKey(id))
                {
                    _temporaryUIActions[id] = action;
                }
            }
        }

        /// <summary>
        /// UI counterpart of RegisterForTemporaryModelLast. AnimateTo uses it so the newest
        /// animation request wins.
        /// </summary>
        internal void RegisterForTemporaryUILast(long id, Action action)
        {
            lock (_temporaryUIActions)
            {
                _temporaryUIActions[id] = action;
            }
        }

        internal void RegisterForTemporaryUI(Action action)
        {
            lock (_temporaryUIActions)
            {
                _temporaryUIActions[_temporaryUIActionId++] = action;
            }
        }

        /// <summary>
        /// Runs and clears the queued model actions, such as size and touch callbacks, then invokes
        /// every permanent model action, which stay registered across passes.
        /// </summary>
        internal virtual void UpdateScriptToModel()
        {
            ExecuteTemporaryActions(ref _temporaryModelActions);
            foreach (var action in _permanentModelActions.Values)
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// Runs and clears queued UI actions, such as starting animations. Nothing stays registered
        /// between passes here.
        /// </summary>
        internal virtual void UpdateModelToUI()
        {
            ExecuteTemporaryActions(ref _temporaryUIActions);
        }

        /// <summary>
        /// Refetches the read-only layout values after the view's size changes.
        /// </summary>
        protected void FetchSizes()
        {
            _width.FetchValue();
            _height.FetchValue();
            _x.FetchValue();
            _y.FetchValue();
        }

        /// <summary>
        /// Copies the queue and clears it under the lock, then runs the copy outside the lock.
        /// Actions can therefore register new actions without blocking, and those run on the next
        /// pass, not this one. An empty queue allocates nothing.
        /// </summary>
        private void ExecuteTemporaryActions(ref Dictionary<long, Action> actions)
        {
            Dictionary<long, Action> actionsToRun = null;

            lock (actions)
            {
                if (actions.Count > 0)
                {
                    actionsToRun = new Dictionary<long, Action>(actions);
                    actions.Clear();
                }
            }
            if (actionsToRun != null)
            {
                foreach (var action in actionsToRun)
                {
                    action.Value?.Invoke();
                }
            }
        }

        /// <summary>
        /// Conversion hook for onTouched. On first use it creates the effect, subscribes to it and
        /// adds it to View.Effects. Later assignments find it already there. The value is returned
        /// unchanged.
        /// </summary>
        private object EnsureTouchExists(object value)
        {
            if (_touchEffect == null)
            {
                _touchEffect = new TouchEffect();
                _touchEffect.TouchAction += OnTouchAction;
                View.Effects.Add(_touchEffect);
            }
            return value;
        }

        /// <summary>
        /// Touch events are queued as model actions, not handled at once. The handler and a
        /// TouchEventProxy built from the event args are used when the next model pass runs.
        /// </summary>
        private void OnTouchAction(object sender, TouchActionEventArgs e)
        {
            RegisterForTemporaryModel(() => _onTouched.Get()?.Invoke(new TouchEventProxy(e)));
        }
    }
}
