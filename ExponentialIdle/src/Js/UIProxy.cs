using System;
using System.Collections.Generic;
using Jint.Native;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Provides access to UI functions.
    /// </summary>
    public class UIProxy
    {
        /// <summary>
        /// Shared by every parameterless create method. It stays empty, because UIProperty removes
        /// only the keys it finds.
        /// </summary>
        private static readonly IDictionary<string, object> _emptyDictionary = new Dictionary<string, object>();

        private Services _services;
        private App _app;

        /// <summary>
        /// Instances need the services and app passed to the internal constructor.
        /// </summary>
        private UIProxy() { }

        internal UIProxy(Services services, App app)
        {
            _services = services;
            _app = app;
        }

        /// <summary>
        /// Creates an <c>ActivityIndicator</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>ActivityIndicator</c>.</returns>
        public ViewProxy createActivityIndicator(IDictionary<string, object> parameters)
        {
            // Each call builds a new proxy. CreateView attaches the services and then applies the
            // script's parameters.
            return CreateView(parameters, new ActivityIndicatorProxy());
        }

        /// <summary>
        /// Creates a <c>Box</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Box</c>.</returns>
        public ViewProxy createBox(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new BoxProxy());
        }

        /// <summary>
        /// Creates a <c>Button</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Button</c>.</returns>
        public ViewProxy createButton(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new ButtonProxy());
        }

        /// <summary>
        /// Creates a <c>CheckBox</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>CheckBox</c>.</returns>
        public ViewProxy createCheckBox(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new CheckBoxProxy());
        }

        /// <summary>
        /// Creates an <c>Entry</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Entry</c>.</returns>
        public ViewProxy createEntry(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new EntryProxy());
        }

        /// <summary>
        /// Creates a <c>Frame</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Frame</c>.</returns>
        public ViewProxy createFrame(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new FrameProxy());
        }

        /// <summary>
        /// Creates a <c>Grid</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Grid</c>.</returns>
        public ViewProxy createGrid(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new GridProxy());
        }

        /// <summary>
        /// Creates an <c>Image</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Image</c>.</returns>
        public ViewProxy createImage(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new ImageProxy());
        }

        /// <summary>
        /// Creates a <c>Label</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Label</c>.</returns>
        public ViewProxy createLabel(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new LabelProxy());
        }

        /// <summary>
        /// Creates a <c>LatexLabel</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>LatexLabel</c>.</returns>
        public ViewProxy createLatexLabel(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new LatexLabel());
        }

        /// <summary>
        /// Creates a <c>Popup</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Popup</c>.</returns>
        public ViewProxy createPopup(IDictionary<string, object> parameters)
        {
            // The popup is the only view that is also given the app.
            return CreateView(parameters, new PopupProxy(_app));
        }

        /// <summary>
        /// Creates a <c>ProgressBar</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>ProgressBar</c>.</returns>
        public ViewProxy createProgressBar(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new ProgressBarProxy());
        }

        /// <summary>
        /// Creates a <c>Slider</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Slider</c>.</returns>
        public ViewProxy createSlider(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new SliderProxy());
        }

        /// <summary>
        /// Creates a <c>ScrollView</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>ScrollView</c>.</returns>
        public ViewProxy createScrollView(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new ScrollViewProxy());
        }

        /// <summary>
        /// Creates a <c>StackLayout</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>StackLayout</c>.</returns>
        public ViewProxy createStackLayout(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new StackLayoutProxy());
        }

        /// <summary>
        /// Creates a <c>Switch</c> view with the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to initialize the view with.</param>
        /// <returns>The created <c>Switch</c>.</returns>
        public ViewProxy createSwitch(IDictionary<string, object> parameters)
        {
            return CreateView(parameters, new SwitchProxy());
        }

        /// <summary>
        /// Creates an <c>ActivityIndicator</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>ActivityIndicator</c>.</returns>
        public ViewProxy createActivityIndicator()
        {
            // The parameterless overloads pass the shared empty dictionary. Each property then
            // falls back to the view's default or the control's current value.
            return createActivityIndicator(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Box</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Box</c>.</returns>
        public ViewProxy createBox()
        {
            return createBox(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Button</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Button</c>.</returns>
        public ViewProxy createButton()
        {
            return createButton(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>CheckBox</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>CheckBox</c>.</returns>
        public ViewProxy createCheckBox()
        {
            return createCheckBox(_emptyDictionary);
        }

        /// <summary>
        /// Creates an <c>Entry</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Entry</c>.</returns>
        public ViewProxy createEntry()
        {
            return createEntry(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Frame</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Frame</c>.</returns>
        public ViewProxy createFrame()
        {
            return createFrame(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Grid</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Grid</c>.</returns>
        public ViewProxy createGrid()
        {
            return createGrid(_emptyDictionary);
        }

        /// <summary>
        /// Creates an <c>Image</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Image</c>.</returns>
        public ViewProxy createImage()
        {
            return createImage(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Label</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Label</c>.</returns>
        public ViewProxy createLabel()
        {
            return createLabel(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>LatexLabel</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>LatexLabel</c>.</returns>
        public ViewProxy createLatexLabel()
        {
            return createLatexLabel(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Popup</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Popup</c>.</returns>
        public ViewProxy createPopup()
        {
            return createPopup(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>ProgressBar</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>ProgressBar</c>.</returns>
        public ViewProxy createProgressBar()
        {
            return createProgressBar(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Slider</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Slider</c>.</returns>
        public ViewProxy createSlider()
        {
            return createSlider(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>ScrollView</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>ScrollView</c>.</returns>
        public ViewProxy createScrollView()
        {
            return createScrollView(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>StackLayout</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>StackLayout</c>.</returns>
        public ViewProxy createStackLayout()
        {
            return createStackLayout(_emptyDictionary);
        }

        /// <summary>
        /// Creates a <c>Switch</c> view with the default parameters.
        /// </summary>
        /// <returns>The created <c>Switch</c>.</returns>
        public ViewProxy createSwitch()
        {
            return createSwitch(_emptyDictionary);
        }

        /// <summary>
        /// Gets the scaled width of the screen's display.
        /// </summary>
        /// <value>The scaled width of the screen's display, in device-independent units.</value>
        public double screenWidth
        {
            // Pixels divided by density. For example, 1080 pixels at density 2.625 gives about
            // 411.4 units.
            get { return DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Gets the scaled height of the screen's display.
        /// </summary>
        /// <value>The scaled height of the screen's display, in device-independent units.</value>
        public double screenHeight
        {
            // Same conversion as screenWidth. For example, 2340 pixels at density 2.625 gives
            // about 891.4 units.
            get { return DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Gets the width of the screen's display.
        /// </summary>
        /// <value>The width of the screen's display, in pixels.</value>
        public double realScreenWidth
        {
            // Raw pixels, not divided by density and not adjusted by the UI scale that views
            // apply.
            get { return DeviceDisplay.MainDisplayInfo.Width; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Gets the height of the screen's display.
        /// </summary>
        /// <value>The height of the screen's display, in pixels.</value>
        public double realScreenHeight
        {
            // Raw pixels, so it differs from screenHeight by a factor of screenDensity.
            get { return DeviceDisplay.MainDisplayInfo.Height; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Gets the enhancement factor used for screen's display.
        /// </summary>
        /// <value>
        /// The display's enhancement factor.
        /// </value>
        public double screenDensity
        {
            // Pixels per device-independent unit, the divisor used by screenWidth and
            // screenHeight.
            get { return DeviceDisplay.MainDisplayInfo.Density; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Displays the achievements of the current custom theory.
        /// </summary>
        public void showCustomTheoryAchievements()
        {
            // Checked first, so no popup is queued during offline progress. The script gets an
            // exception instead.
            if (_app.Session.IsCalculatingOfflineProgress)
            {
                throw new Exception("Cannot show achievements while calculating offline progress.");
            }

            // Stays null unless the active theory is a CustomTheory with at least one achievement.
            List<Achievement> achievements = null;
            // Any other kind of active theory, or none, falls through to the exception below.
            if (_app.CustomTheories.ActiveTheory is CustomTheory theory)
            {
                if (theory.AchievementList.Count > 0)
                {
                    achievements = theory.AchievementList;
                }
            }

            // An empty achievement list is reported the same way as a missing theory.
            if (achievements is null)
            {
                throw new Exception("There are no achievements in this theory.");
            }

            // Runs on the main thread, now or later under this key. The method returns before the
            // popup opens.
            View.MainThread.InvokeOrQueue("CustomTheoryAchievementsProxy", async () =>
            {
                await View.Popup.TryPush(null, new View.AchievementsPopup(_app, achievements));
            });
        }

        /// <summary>
        /// Displays the story chapters of the current custom theory.
        /// </summary>
        public void showCustomTheoryStory()
        {
            // Checked first, so no popup is queued during offline progress. The script gets an
            // exception instead.
            if (_app.Session.IsCalculatingOfflineProgress)
            {
                throw new Exception("Cannot show story chapters while calculating offline progress.");
            }

            // Stays null unless the active theory is a CustomTheory with at least one story
            // chapter.
            List<StoryChapter> storyChapters = null;
            if (_app.CustomTheories.ActiveTheory is CustomTheory theory)
            {
                if (theory.StoryChapterList.Count > 0)
                {
                    storyChapters = theory.StoryChapterList;
                }
            }

            // An empty chapter list is reported the same way as a missing theory.
            if (storyChapters is null)
            {
                throw new Exception("There are no story chapters in this theory.");
            }

            // Runs on the main thread, now or later under this key. The method returns before the
            // popup opens.
            View.MainThread.InvokeOrQueue("CustomTheoryAchievementsProxy", async () =>
            {
                await View.Popup.TryPush(null, new View.StoryChaptersPopup(_app, storyChapters));
            });
        }

        /// <summary>
        /// Services are assigned before Initialize, so they are already set while the parameters
        /// are applied.
        /// </summary>
        private ViewProxy CreateView(IDictionary<string, object> values, ViewProxy view)
        {
            view.Services = _services;
            view.Initialize(values);
            return view;
        }
    }
}
