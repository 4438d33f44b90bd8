/*
 * Refreshes a custom theory panel from a snapshot of theory state passed in by its caller.
 * UpdateUI writes visibility flags, names and equation texts into a CustomTheoryPanelContext,
 * builds or reuses a grid of name/value rows for the quaternary list, copies LaTeX render errors
 * into the theory's context, and overlays a tappable warning grid while that context holds an
 * error. Within UpdateUI every access to the theory's context goes through _app.Sync.
 * UpdateViewProxy pushes script state into a proxy's model on the calling thread, then queues the
 * model-to-UI step on MainThread under the given name.
 */
using System;
using System.Collections.Generic;
using CSharpMath.Forms;
using ExponentialIdle.Js;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTheoryPanel : ContentView
    {
        /// <summary>
        /// Matched with ReferenceEquals in UpdateUI, so a value is blanked only when it is this
        /// same string instance; an equal string held in a different instance is shown as ordinary
        /// text.
        /// </summary>
        private static string _invalidValue = "Invalid Value";
    }
    /// <summary>
    /// Bindable state for the panel, with each property stored through SetField of the base class;
    /// the defaults show the tap-to-select hint, allow stage reset and dim publication until
    /// UpdateUI first runs.
    /// </summary>
    internal class CustomTheoryPanelContext : NotifyPropertyChangedBase
    {
        private bool _isTapToSelectVisible = true;
        public bool IsTapToSelectVisible { get => _isTapToSelectVisible; set => SetField(ref _isTapToSelectVisible, value); }

        private bool _isTheoryVisible;
        public bool IsTheoryVisible { get => _isTheoryVisible; set => SetField(ref _isTheoryVisible, value); }

        private string _theoryName = "";
        public string TheoryName { get => _theoryName; set => SetField(ref _theoryName, value); }

        private string _primaryEquation = "";
        public string PrimaryEquation { get => _primaryEquation; set => SetField(ref _primaryEquation, value); }
        private double _primaryEquationHeight;
        public double PrimaryEquationHeight { get => _primaryEquationHeight; set => SetField(ref _primaryEquationHeight, value); }
        private double _primaryEquationFontSize;
        public double PrimaryEquationFontSize { get => _primaryEquationFontSize; set => SetField(ref _primaryEquationFontSize, value); }

        private double _secondaryEquationHeight;
        public double SecondaryEquationHeight { get => _secondaryEquationHeight; set => SetField(ref _secondaryEquationHeight, value); }
        private double _secondaryEquationFontSize;
        public double SecondaryEquationFontSize { get => _secondaryEquationFontSize; set => SetField(ref _secondaryEquationFontSize, value); }
        private string _secondaryEquation = "";
        public string SecondaryEquation { get => _secondaryEquation; set => SetField(ref _secondaryEquation, value); }

        private string _tertiaryEquation = "";
        public string TertiaryEquation { get => _tertiaryEquation; set => SetField(ref _tertiaryEquation, value); }

        private double _quaternaryEquationWidth;
        public double QuaternaryEquationWidth { get => _quaternaryEquationWidth; set => SetField(ref _quaternaryEquationWidth, value); }

        private bool _isResetStageAvailable = true;
        public bool IsResetStageAvailable { get => _isResetStageAvailable; set => SetField(ref _isResetStageAvailable, value); }

        private bool _isPublicationAvailable;
        public bool IsPublicationAvailable { get => _isPublicationAvailable; set => SetField(ref _isPublicationAvailable, value); }

        /// <summary>
        /// Same dimmed value that UpdateUI uses when publishing is not possible.
        /// </summary>
        private double _publicationOpacity = 0.5;
        public double PublicationOpacity { get => _publicationOpacity; set => SetField(ref _publicationOpacity, value); }

        private bool _isLeftArrowVisible;
        public bool IsLeftArrowVisible { get => _isLeftArrowVisible; set => SetField(ref _isLeftArrowVisible, value); }

        private bool _isRightArrowVisible;
        public bool IsRightArrowVisible { get => _isRightArrowVisible; set => SetField(ref _isRightArrowVisible, value); }
    }
    public partial class CustomTheoryPanel
    {
        public void UpdateUI(CustomTheory theory, string theoryName, bool isResetStageSupported, bool isPublicationAvailable,
            bool canPublish,
            bool isPermanentAffordable, bool isUpgradeAffordable,
            string primaryEquation, double primaryEquationHeight, double primaryEquationScale, string secondaryEquation, double secondaryEquationHeight, double secondaryEquationScale, string tertiaryEquation,
            bool isLeftArrowVisible, bool isRightArrowVisible,
            List<string> quaternaryValues, List<string> quaternaryNames
        )
        {
            // Exactly one of the hint and the theory view is visible, chosen by whether a theory
            // is loaded.
            _context.IsTapToSelectVisible = theory is null;
            _context.IsTheoryVisible = theory is not null;
            _context.TheoryName = theoryName;
            _context.IsResetStageAvailable = isResetStageSupported;
            _context.IsPublicationAvailable = isPublicationAvailable;
            _context.PublicationOpacity = canPublish ? 1 : 0.5;

            // When _uiDelegate is set, upgrade highlights, equations, quaternary rows and the
            // currency bar are all skipped; the flags above and the error handling below still
            // run.
            if (_uiDelegate is null)
            {
                _upgradeList?.SetSwitchHighlight(isPermanentAffordable);
                _permanentUpgradeList?.SetSwitchHighlight(isUpgradeAffordable);

                if (_equationDelegate is null)
                {
                    // Heights arrive unscaled and are multiplied by the UI scale, e.g. height 40
                    // at scale 1.5 gives 60.
                    double scale = AppServices.Instance.UI.Scale;
                    _context.PrimaryEquation = primaryEquation;
                    _context.PrimaryEquationHeight = primaryEquationHeight * scale;
                    // The resource must be a boxed short or the unboxing cast throws; the product
                    // is truncated, e.g. a base of 20 at scale 1.33 gives 26.6 and is stored as
                    // 26.
                    _context.PrimaryEquationFontSize = (short)((short)Application.Current.Resources["MathFontSize14"] * primaryEquationScale);
                    _context.SecondaryEquation = secondaryEquation;
                    _context.SecondaryEquationHeight = secondaryEquationHeight * scale;
                    _context.SecondaryEquationFontSize = (short)((short)Application.Current.Resources["MathFontSize11"] * secondaryEquationScale);
                    _context.TertiaryEquation = tertiaryEquation;
                    _context.IsLeftArrowVisible = isLeftArrowVisible;
                    _context.IsRightArrowVisible = isRightArrowVisible;
                    // A width of 128 scaled (256 at scale 2) when there are values, otherwise 0 so
                    // the quaternary column collapses.
                    _context.QuaternaryEquationWidth = quaternaryValues is null ? 0 : (120 + 8) * scale;

                    // Decides whether the rows must be rebuilt, by comparing the names with those
                    // from the previous rebuild.
                    bool changed = false;
                    if (quaternaryNames is not null)
                    {
                        // No earlier names, or a different count, always counts as a change.
                        if (lastQuaternaryNames is null || quaternaryNames.Count != lastQuaternaryNames.Count)
                        {
                            changed = true;
                        }
                        else
                        {
                            for (int i = 0; i < quaternaryNames.Count; i++)
                            {
                                if (quaternaryNames[i] != lastQuaternaryNames[i])
                                {
                                    changed = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // lastQuaternaryNames holds the caller's own list object, so this empties
                        // that earlier list; null names always force a rebuild.
                        lastQuaternaryNames?.Clear();
                        changed = true;
                    }
                    // A rebuild also happens when there are no values, or when the value count
                    // differs from the number of existing labels.
                    if (changed || quaternaryValues is null || quaternaryValues.Count != _quaternaryValues.Count)
                    {
                        QuaternaryGrid.Children.Clear();
                        _quaternaryValues.Clear();
                        // Stores the reference, not a copy, so a caller that refills and passes
                        // the same list again is compared against itself and sees no change.
                        lastQuaternaryNames = quaternaryNames;
                        if (quaternaryValues is not null)
                        {
                            // Rows follow the name count, so names must be present whenever values
                            // are; the value count should match it, otherwise every call rebuilds
                            // and a longer value list indexes past the labels.
                            for (int i = 0; i < quaternaryNames.Count; i++)
                            {
                                // A null name gives an empty formula; otherwise LaTeX spacing and
                                // an equals sign are appended, e.g. x becomes x\;\!\,=.
                                var nameView = new MathView()
                                {
                                    Style = Resources["QuaternaryLayerParam"] as Style,
                                    LaTeX = quaternaryNames[i] is not null ? $@"{quaternaryNames[i]}\;\!\,=" : ""
                                };
                                var valueView = new Label()
                                {
                                    Style = Resources["QuaternaryLayerValue"] as Style
                                };
                                // Name goes in column 0 and its value label in column 1 of row i.
                                QuaternaryGrid.Children.Add(nameView, 0, i);
                                QuaternaryGrid.Children.Add(valueView, 1, i);
                                // Labels are kept so later calls with the same shape only update
                                // their text without rebuilding.
                                _quaternaryValues.Add(valueView);
                            }
                        }
                    }
                    if (quaternaryValues is not null)
                    {
                        for (int i = 0; i < quaternaryValues.Count; i++)
                        {
                            // The sentinel shows an empty cell at full opacity.
                            if (ReferenceEquals(quaternaryValues[i], _invalidValue))
                            {
                                _quaternaryValues[i].Text = "";
                                _quaternaryValues[i].Opacity = 1;
                            }
                            else
                            {
                                // A null value means locked: the locked text is shown at half
                                // opacity.
                                _quaternaryValues[i].Text = quaternaryValues[i] ?? _stringLocked;
                                _quaternaryValues[i].Opacity = quaternaryValues[i] is null ? 0.5 : 1;
                            }
                        }
                    }
                }
                if (_currencyBarDelegate is null)
                {
                    UpdateCurrencyBar();
                }
            }
            // Render errors reported by the equation views are written into the theory's context,
            // which is what makes HasError true below.
            if (!string.IsNullOrEmpty(PrimaryEquation.ErrorMessage))
            {
                _app.Sync(() => theory.Services.Context.SetError("LaTeX error in primary equation: " + PrimaryEquation.ErrorMessage));
            }
            if (!string.IsNullOrEmpty(SecondaryEquation.ErrorMessage))
            {
                _app.Sync(() => theory.Services.Context.SetError("LaTeX error in secondary equation: " + SecondaryEquation.ErrorMessage));
            }
            if (!string.IsNullOrEmpty(TertiaryEquation.ErrorMessage))
            {
                _app.Sync(() => theory.Services.Context.SetError("LaTeX error in tertiary equation: " + TertiaryEquation.ErrorMessage));
            }
            // A missing theory counts as no error.
            bool hasError = _app.Sync(() => theory?.Services.Context.HasError ?? false);
            if (hasError)
            {
                // The overlay is built once; while it exists, later errors do not rebuild it, so
                // its popup keeps the message captured here.
                if (_errorGrid is null)
                {
                    string error = _app.Sync(() => theory.Services.Context.Error);
                    var errorTouchEffect = new TouchEffect();
                    // Only a touch release opens the popup, not press or move events.
                    errorTouchEffect.TouchAction += async (s, e) =>
                    {
                        if (e.Type == TouchActionType.Released)
                        {
                            var popup = GenericPopup.CreateInformation(_app);
                            popup.Title = Localization.Get("RewardsPopupPermErrTitle");
                            popup.Message1 = error;
                            await Popup.TryPush(Navigation, popup);
                        }
                    };

                    // A semi-transparent gray layer with a centred warning icon, 48 units scaled,
                    // covering the cell it is placed in.
                    _errorGrid = new Grid
                    {
                        Children =
                        {
                            new Grid
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.Gray,
                                Opacity = 0.8
                            },
                            new Image
                            {
                                HeightRequest = 48 * AppServices.Instance.UI.Scale,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Source = ImageSource.FromFile("warning.png")
                            }
                        },
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Effects =
                        {
                            errorTouchEffect
                        }
                    };
                    // Placed in column 0, row 1 of TheoryGrid, over the theory content.
                    TheoryGrid.Children.Add(_errorGrid, 0, 1);
                }
            }
            else
            {
                if (_errorGrid is not null)
                {
                    TheoryGrid.Children.Remove(_errorGrid);
                    // Cleared so that a later error builds a new overlay with the current message.
                    _errorGrid = null;
                }
            }
        }
        /// <summary>
        /// Does nothing for a null proxy; otherwise the script-to-model step runs on the calling
        /// thread and the model-to-UI step is handed to MainThread under the given name.
        /// </summary>
        private void UpdateViewProxy(CustomTheory theory, string name, ViewProxy proxy)
        {
            if (proxy is not null)
            {
                // Once the context holds an error, the proxy is no longer updated until that error
                // is cleared.
                if (theory.Services.Context.HasError) return;
                try
                {
                    proxy.UpdateScriptToModel();
                }
                catch (Exception e)
                {
                    // The failure is recorded without the Sync wrapper used in UpdateUI, and the
                    // UI step below is still queued.
                    theory.Services.Context.SetErrorException(e);
                }
                MainThread.InvokeOrQueue(name, () =>
                {
                    try
                    {
                        proxy.UpdateModelToUI();
                    }
                    catch (Exception e)
                    {
                        // Errors from the UI step are recorded through _app.Sync, since this code
                        // runs from the MainThread queue.
                        _app.Sync(() => theory.Services.Context.SetErrorException(e));
                    }
                });
            }
        }
    }
}
