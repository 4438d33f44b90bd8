/*
 * Runs a JavaScript theory script through Jint and exposes it to the game as a Theory subclass.
 * The constructor executes the script once, then looks up optional global functions by name and
 * keeps their handles. Each override calls its handle through Invoke when present and returns a
 * default when absent. Return values pass through the ConvertTo helpers, which all follow one
 * rule: once Services.Context holds an error, they return null and callers fall back to defaults.
 * The class also stores the achievements and story chapters the script registers, and saves their
 * unlock state together with the script's own state in one string.
 */
using Acornima.Ast;
using ExponentialIdle.Js;
using Jint;
using Jint.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ExponentialIdle
{
    public partial class CustomTheory : Theory
    {
        /// <summary>
        /// Tau cap of 10^600, built from BigNumber arithmetic when the class is first used.
        /// </summary>
        public static readonly BigNumber MaxContributingTau = BigNumber.Ten.Pow(BigNumber.From(600));

        /// <summary>
        /// Handles to the script's optional global functions, resolved once in the constructor by
        /// TryGetSymbol. A null handle means the script does not define that function, and the
        /// matching override returns its built-in default.
        /// </summary>
        private JsValue _getPrimaryEquation;
        private JsValue _getSecondaryEquation;
        private JsValue _getTertiaryEquation;
        private JsValue _getQuaternaryEntries;
        private JsValue _isCurrencyVisible;
        private JsValue _alwaysShowRefundButtons;

        private JsValue _getCompletion;

        private JsValue _getResetStageMessage;
        private JsValue _canResetStage;
        private JsValue _resetStage;

        private JsValue _canGoToPreviousStage;
        private JsValue _canGoToNextStage;
        private JsValue _goToPreviousStage;
        private JsValue _goToNextStage;

        private JsValue _get2DGraphValue;
        private JsValue _get3DGraphPoint;
        private JsValue _get3DGraphTranslation;

        private JsValue _getPublicationMultiplierFormula;
        private JsValue _getPublicationMultiplier;

        private JsValue _getTau;
        private JsValue _getCurrencyFromTau;

        private JsValue _resume;
        private JsValue _tick;
        private JsValue _prePublish;
        private JsValue _postPublish;
        private JsValue _updateAvailability;

        private JsValue _getInternalState;
        private JsValue _setInternalState;

        private JsValue _getEquationOverlay;
        private JsValue _getEquationUnderlay;
        private JsValue _getEquationDelegate;
        private JsValue _getCurrencyBarDelegate;
        private JsValue _getUpgradeListDelegate;
        private JsValue _getUIDelegate;

        /// <summary>
        /// The public list keeps registration order for iteration, and the private dictionary gives
        /// id lookup and rejects duplicate ids. Achievements and story chapters below use the same
        /// pairing.
        /// </summary>
        public List<AchievementCategory> AchievementCategoryList = new List<AchievementCategory>();
        private Dictionary<int, AchievementCategory> _achievementCategoryIds = new Dictionary<int, AchievementCategory>();

        public List<Achievement> AchievementList = new List<Achievement>();
        private Dictionary<int, Achievement> _achievementIds = new Dictionary<int, Achievement>();

        public List<StoryChapter> StoryChapterList = new List<StoryChapter>();
        private Dictionary<int, StoryChapter> _storyChapterIds = new Dictionary<int, StoryChapter>();

        private AchievementCategory _dummyCategory = new AchievementCategory(-1, "");

        /// <summary>
        /// Set for the duration of Publish so that a nested Publish call, for example from
        /// prePublish or postPublish, returns at once instead of publishing again.
        /// </summary>
        private bool _isPublishing = false;

        /// <summary>
        /// Cached entries reused across calls by FillQuaternaryEntries, so the same QuaternaryEntry
        /// objects are updated in place instead of being recreated each frame.
        /// </summary>
        private List<QuaternaryEntry> _quaternaryEntries = new List<QuaternaryEntry>();
        /// <summary>
        /// Names of script functions currently running. Invoke uses it to refuse re-entering a
        /// function that is still on the stack.
        /// </summary>
        private HashSet<string> _invoking = new HashSet<string>();

        public Js.Services Services { get; private set; }

        public string Script { get; private set; } = "";
        public string ScriptId { get; private set; } = "";
        public bool IsOfficial { get; private set; }
        public bool Paused { get; set; }

        /// <summary>
        /// Order matters here: the "theory" global must be set before the script executes so
        /// top-level script code can use it, and every handle lookup must follow execution so that
        /// top-level definitions exist. If parsing or execution throws, the error is stored in the
        /// context and the constructor returns early, leaving every handle null and Name unset.
        /// </summary>
        public CustomTheory(int id, string scriptId, string script, bool isOfficial, bool isFromSDK, ExponentialIdle.Js.Services services, TheoriesBase theories)
            : base(id, "")
        {
            Script = SanitizeScript(script);
            ScriptId = scriptId;
            Services = services;

            IsOfficial = isOfficial;

            Services.Context.SetValue("theory", new TheoryProxy(Services, theories, this, true, false, false));
            // Image caching is turned off only when the theory comes from the SDK.
            Services.ImageSourceProxy.UseCache = !isFromSDK;

            try
            {
                var preparedScript = Services.Context.ParseScript(Script);
                AssertImageUri(preparedScript);
                Services.Context.Execute(preparedScript);
            }
            catch (Exception e)
            {
                Services.Context.SetErrorException(e);
                return;
            }

            // The name can come from a static 'name' value, a 'getName' function, or both.
            // GetTranslation prefers the function's result for the active language and falls back
            // to the static value.
            var name = TryGetSymbol("name");
            var nameValue = name == null ? null : ConvertToClass<string>(name, "Script name");

            var getName = TryGetSymbol("getName");

            if (nameValue == null && getName == null)
            {
                Services.Context.SetError("The theory must either provide 'name' or 'getName'");
                return;
            }

            // GetTranslation throws if neither source yields a non-empty string. The exception is
            // not caught here, so it propagates out of the constructor.
            Name = GetTranslation("name", nameValue, getName);

            _getPrimaryEquation = TryGetSymbol("getPrimaryEquation");
            _getSecondaryEquation = TryGetSymbol("getSecondaryEquation");
            _getTertiaryEquation = TryGetSymbol("getTertiaryEquation");
            _getQuaternaryEntries = TryGetSymbol("getQuaternaryEntries");
            _isCurrencyVisible = TryGetSymbol("isCurrencyVisible");
            _alwaysShowRefundButtons = TryGetSymbol("alwaysShowRefundButtons");

            _getCompletion = TryGetSymbol("getCompletion");

            _resetStage = TryGetSymbol("resetStage");
            _canResetStage = TryGetSymbol("canResetStage");
            _getResetStageMessage = TryGetSymbol("getResetStageMessage");

            _canGoToPreviousStage = TryGetSymbol("canGoToPreviousStage");
            _canGoToNextStage = TryGetSymbol("canGoToNextStage");
            _goToPreviousStage = TryGetSymbol("goToPreviousStage");
            _goToNextStage = TryGetSymbol("goToNextStage");

            _get2DGraphValue = TryGetSymbol("get2DGraphValue");
            _get3DGraphPoint = TryGetSymbol("get3DGraphPoint");
            _get3DGraphTranslation = TryGetSymbol("get3DGraphTranslation");

            _getPublicationMultiplierFormula = TryGetSymbol("getPublicationMultiplierFormula");
            _getPublicationMultiplier = TryGetSymbol("getPublicationMultiplier");

            _getTau = TryGetSymbol("getTau");
            _getCurrencyFromTau = TryGetSymbol("getCurrencyFromTau");

            _resume = TryGetSymbol("resume");
            _tick = TryGetSymbol("tick");
            _prePublish = TryGetSymbol("prePublish");
            _postPublish = TryGetSymbol("postPublish");
            _updateAvailability = TryGetSymbol("updateAvailability");

            _getInternalState = TryGetSymbol("getInternalState");
            _setInternalState = TryGetSymbol("setInternalState");

            _getEquationOverlay = TryGetSymbol("getEquationOverlay");
            _getEquationUnderlay = TryGetSymbol("getEquationUnderlay");
            _getEquationDelegate = TryGetSymbol("getEquationDelegate");
            _getCurrencyBarDelegate = TryGetSymbol("getCurrencyBarDelegate");
            _getUpgradeListDelegate = TryGetSymbol("getUpgradeListDelegate");
            _getUIDelegate = TryGetSymbol("getUIDelegate");

            // Sanity check on the raw multiplier, before GetBonusImpl clamps it to 1, evaluated at
            // the cost of the first Publication level. A value under 1 there only logs a warning
            // and does not set an error.
            if (_getPublicationMultiplier != null && PublicationUpgrade != null)
            {
                if (GetBonusRaw(PublicationUpgrade.CostModel.GetCost(0)) < BigNumber.One)
                {
                    Services.Context.Log("Warning: The cost of the Publication upgrade is too low. The publication multiplier will be less than 1 when the upgrade becomes affordable.");
                }
            }
        }

        public void Unsubscribe()
        {
            Services.Unsubscribe();
        }

        /// <summary>
        /// JavaScript numbers arrive as double, so only whole values are accepted. For example, 3.0
        /// gives 3, while 2.5 sets an error and gives null. A null return means an error is now set
        /// in the context.
        /// </summary>
        private int? ConvertToInt(JsValue value, string errorPrefix)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return null;
            }

            // The cast-and-compare test rejects fractions. NaN fails it too, because NaN never
            // equals itself.
            if (obj is double d && (int)d == d)
            {
                return (int)d;
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type: Integer. Actual type: " + CSharpRepresentation.Get(obj));
                return null;
            }
        }

        /// <summary>
        /// Reads a two-element JavaScript array as a typed pair. It returns null and sets an error
        /// if the value is not an array, has a length other than 2, or either element fails its
        /// type test.
        /// </summary>
        private Tuple<T1, T2> ConvertToPair<T1, T2>(JsValue value, string errorPrefix)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return null;
            }

            if (!(obj is Array array) || array.Length != 2)
            {
                Services.Context.SetError(errorPrefix + ": Expected type: Array of two elements. Actual type: " + CSharpRepresentation.Get(obj.GetType()));
                return null;
            }

            T1 value1;
            T2 value2;

            obj = array.GetValue(0);
            if (obj is T1 valueT1)
            {
                value1 = valueT1;
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type in array: " + CSharpRepresentation.Get(typeof(T1)) + ". Actual type: " + CSharpRepresentation.Get(array.GetValue(0)));
                return null;
            }

            obj = array.GetValue(1);
            if (obj is T2 valueT2)
            {
                value2 = valueT2;
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type in array: " + CSharpRepresentation.Get(typeof(T2)) + ". Actual type: " + CSharpRepresentation.Get(array.GetValue(1)));
                return null;
            }

            return new Tuple<T1, T2>(value1, value2);
        }

        /// <summary>
        /// Syncs _quaternaryEntries with the script's array. The list is first resized to the
        /// array's length: extra tail items are removed, or null slots are appended. Each slot is
        /// then filled from the matching element. For example, a cached list of 3 and a returned
        /// array of 2 drops the third entry and updates the first two in place.
        /// </summary>
        private void FillQuaternaryEntries(JsValue value, string errorPrefix)
        {
            if (Services.Context.HasError)
            {
                return;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return;
            }

            if (!(obj is Array array))
            {
                Services.Context.SetError(errorPrefix + ": Expected type: Array of QuaternaryEntry. Actual type: " + CSharpRepresentation.Get(obj.GetType()));
                return;
            }

            if (_quaternaryEntries.Count != array.Length)
            {
                while (_quaternaryEntries.Count > array.Length)
                {
                    _quaternaryEntries.RemoveAt(_quaternaryEntries.Count - 1);
                }

                while (_quaternaryEntries.Count < array.Length)
                {
                    _quaternaryEntries.Add(null);
                }
            }

            int index = 0;
            foreach (var element in array)
            {
                // An existing entry is updated rather than replaced, so anything still holding
                // that object sees the new name and value.
                if (element is QuaternaryEntryProxy proxy)
                {
                    if (_quaternaryEntries[index] == null)
                    {
                        _quaternaryEntries[index] = new QuaternaryEntry(proxy.name, proxy.value);
                    }
                    else
                    {
                        _quaternaryEntries[index].Name = proxy.name;
                        _quaternaryEntries[index].Value = proxy.value;
                    }
                }
                else if (element == null)
                {
                    _quaternaryEntries[index] = null;
                }
                else
                {
                    // On a wrong element type the fill stops, so later slots keep whatever they
                    // held from the previous call.
                    Services.Context.SetError(errorPrefix + ": Expected type in array: QuaternaryEntry. Actual type: " + CSharpRepresentation.Get(element));
                    return;
                }

                index++;
            }
        }

        /// <summary>
        /// Boxed struct conversion, such as bool or double. It returns null when an error already
        /// exists, when the value is null or undefined, or when the type does not match. Callers
        /// use ?? to supply their default.
        /// </summary>
        private T? ConvertToStruct<T>(JsValue value, string errorPrefix) where T : struct
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return null;
            }

            if (obj is T t)
            {
                return t;
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type: " + CSharpRepresentation.Get(typeof(T)) + ". Actual type: " + CSharpRepresentation.Get(obj.GetType()));
                return null;
            }
        }

        /// <summary>
        /// Reference-type counterpart of ConvertToStruct, with the same null-on-error contract.
        /// </summary>
        private T ConvertToClass<T>(JsValue value, string errorPrefix) where T : class
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return null;
            }

            if (obj is T t)
            {
                return t;
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type: " + CSharpRepresentation.Get(typeof(T)) + ". Actual type: " + CSharpRepresentation.Get(obj.GetType()));
                return null;
            }
        }

        /// <summary>
        /// Accepts either a BigNumberProxy or a plain JavaScript number.
        /// </summary>
        private BigNumber ConvertToBigNumber(JsValue value, string errorPrefix)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var obj = ConvertToObject(value, errorPrefix);
            if (obj == null)
            {
                return null;
            }

            if (obj is BigNumberProxy bigNumberProxy)
            {
                return bigNumberProxy.ToBigNumber();
            }
            else if (obj is double d)
            {
                // Infinity and NaN both set an error but still produce BigNumber zero instead of
                // null. Because the error is now set, every later conversion returns null until
                // the error is cleared.
                if (double.IsInfinity(d))
                {
                    Services.Context.SetError(errorPrefix + ": The value cannot be infinite.");
                    d = 0d;
                }

                if (double.IsNaN(d))
                {
                    Services.Context.SetError(errorPrefix + ": The value cannot be NaN (Not a number).");
                    d = 0d;
                }

                return new BigNumber(d);
            }
            else
            {
                Services.Context.SetError(errorPrefix + ": Expected type: Number or BigNumber. Actual type: " + CSharpRepresentation.Get(obj.GetType()));
                return null;
            }
        }

        /// <summary>
        /// Shared entry point for all conversions. JavaScript undefined, JavaScript null and a
        /// missing handle are all reported as "cannot be null".
        /// </summary>
        private object ConvertToObject(JsValue value, string errorPrefix)
        {
            if (value == null || value.IsUndefined() || value.IsNull())
            {
                Services.Context.SetError(errorPrefix + ": The value cannot be null");
                return null;
            }

            return value.ToObject();
        }

        /// <summary>
        /// Strict lookup: a missing global is itself an error, unlike TryGetSymbol.
        /// </summary>
        private JsValue GetSymbol(string name)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var funcHandle = Services.Context.GetValue(name);
            if (funcHandle == null || funcHandle.IsUndefined())
            {
                Services.Context.SetError("Missing symbol: " + name);
                return null;
            }

            return funcHandle;
        }

        /// <summary>
        /// Lenient lookup: an undefined global gives null without setting an error. Like every
        /// helper here, it gives null once an error is already set, which is why the constructor's
        /// lookups stop resolving after the first failure.
        /// </summary>
        private JsValue TryGetSymbol(string name)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            var funcHandle = Services.Context.GetValue(name);
            if (funcHandle != null && funcHandle.IsUndefined())
            {
                return null;
            }

            return funcHandle;
        }

        /// <summary>
        /// Every call into the script goes through this method, apart from GetTranslation. It does
        /// nothing once an error exists, and it turns any exception thrown by the script into the
        /// context's error state, returning null. Callers therefore never see a script exception,
        /// only a null result that the converters then reject.
        /// </summary>
        private JsValue Invoke(string name, JsValue function, params JsValue[] parameters)
        {
            if (Services.Context.HasError)
            {
                return null;
            }

            JsValue res = null;

            // Re-entry guard keyed by name. The rejection is raised outside the try block below,
            // so this method's catch does not turn it into a context error.
            if (!_invoking.Add(name))
            {
                Js.ExceptionHelper.Throw("The function '" + name + "' is already being called.");
            }

            try
            {
                res = Services.Context.Invoke(function, parameters);
            }
            catch (Exception exception)
            {
                Services.Context.SetErrorException(exception);
            }

            // Reached after both success and a caught exception, so the name is always released
            // for the next call.
            _invoking.Remove(name);
            return res;
        }

        /// <summary>
        /// Returns the text unchanged. Every string bound for LaTeX display still passes through
        /// here.
        /// </summary>
        private string SanitizeLatex(string text)
        {
            return text;
        }

        protected override string GetPrimaryEquation()
        {
            if (_getPrimaryEquation == null)
            {
                return "";
            }

            return SanitizeLatex(ConvertToClass<string>(Invoke("getPrimaryEquation", _getPrimaryEquation), "Returned value of 'getPrimaryEquation'") ?? "");
        }

        protected override string GetSecondaryEquation()
        {
            if (_getSecondaryEquation == null)
            {
                return "";
            }

            return SanitizeLatex(ConvertToClass<string>(Invoke("getSecondaryEquation", _getSecondaryEquation), "Returned value of 'getSecondaryEquation'") ?? "");
        }

        protected override string GetTertiaryEquation()
        {
            if (_getTertiaryEquation == null)
            {
                return "";
            }

            return SanitizeLatex(ConvertToClass<string>(Invoke("getTertiaryEquation", _getTertiaryEquation), "Returned value of 'getTertiaryEquation'") ?? "");
        }

        /// <summary>
        /// Returns null when the script defines no getQuaternaryEntries; otherwise it returns the
        /// shared cached list, which may contain null slots.
        /// </summary>
        protected override List<QuaternaryEntry> GetQuaternaryEntries()
        {
            if (_getQuaternaryEntries == null)
            {
                return null;
            }

            FillQuaternaryEntries(Invoke("getQuaternaryEntries", _getQuaternaryEntries), "Returned value of 'getQuaternaryEntries'");

            foreach (var element in _quaternaryEntries)
            {
                if (element != null)
                {
                    element.Name = SanitizeLatex(element.Name);
                    element.Value = SanitizeLatex(element.Value);
                }
            }

            return _quaternaryEntries;
        }

        public override bool IsCurrencyVisible(int index)
        {
            if (_isCurrencyVisible == null)
            {
                return true;
            }

            // The index is passed to the script as a number. The currency counts as visible when
            // the function is missing or its result cannot be read.
            return ConvertToStruct<bool>(Invoke("isCurrencyVisible", _isCurrencyVisible, index), "Returned value of 'isCurrencyVisible'") ?? true;
        }

        public override bool IsTauSupported()
        {
            return _getTau != null;
        }

        public override bool IsCompletionSupported()
        {
            return _getCompletion != null;
        }

        public override bool AlwaysShowRefundButtons()
        {
            if (_alwaysShowRefundButtons == null)
            {
                return false;
            }

            return ConvertToStruct<bool>(Invoke("alwaysShowRefundButtons", _alwaysShowRefundButtons), "Returned value of 'alwaysShowRefundButtons'") ?? false;
        }

        public override int GetCompletion()
        {
            if (_getCompletion == null)
            {
                return 0;
            }

            // The result is clamped to the range 0 to 100. For example, 150 gives 100, -5 gives 0,
            // and an unreadable value gives 0.
            return Math.Min(Math.Max(0, ConvertToInt(Invoke("getCompletion", _getCompletion), "Returned value of 'getCompletion'") ?? 0), 100);
        }

        public override string GetResetStageMessage()
        {
            if (_getResetStageMessage == null)
            {
                return Localization.Get("TheoryResetStage");
            }

            // Falls back to the localized default message if the script returns something that is
            // not a string.
            return ConvertToClass<string>(Invoke("getResetStageMessage", _getResetStageMessage), "Returned value of 'getResetStageMessage'") ?? Localization.Get("TheoryResetStage");
        }

        public override bool CanResetStage()
        {
            if (_canResetStage == null)
            {
                return false;
            }

            return ConvertToStruct<bool>(Invoke("canResetStage", _canResetStage), "Returned value of 'canResetStage'") ?? false;
        }

        public override void ResetStage()
        {
            if (_resetStage == null)
            {
                return;
            }

            Invoke("resetStage", _resetStage);
        }

        public override bool CanGoToPreviousStage()
        {
            if (_canGoToPreviousStage == null)
            {
                return false;
            }

            return ConvertToStruct<bool>(Invoke("canGoToPreviousStage", _canGoToPreviousStage), "Returned value of 'canGoToPreviousStage'") ?? false;
        }

        public override bool CanGoToNextStage()
        {
            if (_canGoToNextStage == null)
            {
                return false;
            }

            return ConvertToStruct<bool>(Invoke("canGoToNextStage", _canGoToNextStage), "Returned value of 'canGoToNextStage'") ?? false;
        }

        public override void GoToPreviousStage()
        {
            if (_goToPreviousStage == null)
            {
                return;
            }

            Invoke("goToPreviousStage", _goToPreviousStage);
        }

        public override void GoToNextStage()
        {
            if (_goToNextStage == null)
            {
                return;
            }

            Invoke("goToNextStage", _goToNextStage);
        }

        public override bool Use2DGraph()
        {
            return _get2DGraphValue != null;
        }

        public override float Get2DGraphValue()
        {
            if (_get2DGraphValue == null)
            {
                return 0;
            }

            // The double is narrowed to float, so finite doubles beyond float range also fail the
            // check below. For example, 1e39 becomes infinity, which sets the single-precision
            // error and returns 0.
            var res = (float)(ConvertToStruct<double>(Invoke("get2DGraphValue", _get2DGraphValue), "Returned value of 'get2DGraphValue'") ?? 0);

            if (float.IsNaN(res) || float.IsInfinity(res))
            {
                if (float.IsInfinity(res))
                {
                    Services.Context.SetError("Returned value of 'get2DGraphValue': The returned value cannot be infinite (single precision).");
                }

                if (float.IsNaN(res))
                {
                    Services.Context.SetError("Returned value of 'get2DGraphValue': The returned value cannot be NaN (Not a Number).");
                }

                res = 0;
            }

            return res;
        }

        public override bool Use3DGraph()
        {
            return _get3DGraphPoint != null;
        }

        public override Vector3 Get3DGraphPoint()
        {
            if (_get3DGraphPoint == null)
            {
                return Vector3.Zero;
            }

            // A missing or invalid result gives the origin instead of null.
            return ConvertToClass<Vector3Proxy>(Invoke("get3DGraphPoint", _get3DGraphPoint), "Returned value of 'get3DGraphPoint'")?.ToVector3() ?? Vector3.Zero;
        }

        public Vector3 Get3DGraphTranslation()
        {
            if (_get3DGraphTranslation == null)
            {
                return Vector3.Zero;
            }

            return ConvertToClass<Vector3Proxy>(Invoke("get3DGraphTranslation", _get3DGraphTranslation), "Returned value of 'get3DGraphTranslation'")?.ToVector3() ?? Vector3.Zero;
        }

        /// <summary>
        /// The publication symbol is passed to the script, which returns a LaTeX formula string.
        /// </summary>
        public override string GetBonusFormulaImpl(string symbol)
        {
            if (_getPublicationMultiplierFormula == null)
            {
                return "";
            }

            return SanitizeLatex(ConvertToClass<string>(Invoke("getPublicationMultiplierFormula", _getPublicationMultiplierFormula, symbol), "Returned value of 'getPublicationMultiplierFormula'") ?? "");
        }

        /// <summary>
        /// The script receives tau wrapped as a BigNumberProxy. Its result is raised to at least 1,
        /// so a script returning 0.5 yields a multiplier of 1. An invalid result also yields 1.
        /// </summary>
        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            if (_getPublicationMultiplier == null)
            {
                return BigNumber.One;
            }

            var res = ConvertToBigNumber(Invoke("getPublicationMultiplier", _getPublicationMultiplier, Services.Context.ToJsValue(new BigNumberProxy(tau))), "Returned value of 'getPublicationMultiplier'");
            return res?.Max(BigNumber.One) ?? BigNumber.One;
        }

        /// <summary>
        /// Same call as GetBonusImpl but without the lower bound of 1. The constructor uses it to
        /// detect multipliers below 1.
        /// </summary>
        private BigNumber GetBonusRaw(BigNumber tau)
        {
            if (_getPublicationMultiplier == null)
            {
                return BigNumber.One;
            }

            var res = ConvertToBigNumber(Invoke("getPublicationMultiplier", _getPublicationMultiplier, Services.Context.ToJsValue(new BigNumberProxy(tau))), "Returned value of 'getPublicationMultiplier'");
            return res ?? BigNumber.One;
        }

        /// <summary>
        /// Without a getTau function the base class computes tau. With one, an invalid result gives
        /// zero rather than the base value.
        /// </summary>
        protected override BigNumber GetTau()
        {
            if (_getTau == null)
            {
                return base.GetTau();
            }

            return ConvertToBigNumber(Invoke("getTau", _getTau), "Returned value of 'getTau'") ?? BigNumber.Zero;
        }

        /// <summary>
        /// The script must return a [BigNumber, string] array. A tuple of two nulls means either
        /// that no function is defined or that the result was rejected, and callers must handle
        /// both nulls.
        /// </summary>
        public ValueTuple<BigNumber, string> GetCurrencyFromTau(BigNumber tau)
        {
            if (_getCurrencyFromTau == null)
            {
                return new ValueTuple<BigNumber, string>(null, null);
            }

            var res = ConvertToPair<BigNumberProxy, string>(Invoke("getCurrencyFromTau", _getCurrencyFromTau, Services.Context.ToJsValue(new BigNumberProxy(tau))), "Returned value of 'getCurrencyFromTau'");
            return res == null ? new ValueTuple<BigNumber, string>(null, null) : new ValueTuple<BigNumber, string>(res.Item1.ToBigNumber(), res.Item2);
        }

        /// <summary>
        /// The base class resumes first, then the script's resume hook runs.
        /// </summary>
        public override void Resume()
        {
            base.Resume();

            if (_resume == null)
            {
                return;
            }

            Invoke("resume", _resume);
        }

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            if (_tick == null)
            {
                return;
            }

            // Elapsed time and multiplier are passed on as JavaScript numbers. The script is
            // responsible for all state changes during a tick.
            Invoke("tick", _tick, elapsedTime, multiplier);

        }

        /// <summary>
        /// Each registered achievement and chapter is offered a chance to unlock. While Paused,
        /// unlocks still take effect but the unlock events are not raised.
        /// </summary>
        public void DoUnlockablesTick()
        {
            foreach (var element in AchievementList)
            {
                if (element.TryUnlock())
                {
                    if (!Paused)
                    {
                        Services.Achievements.AchievementUnlocked?.Invoke(element);
                    }
                }
            }

            foreach (var element in StoryChapterList)
            {
                if (element.TryUnlock())
                {
                    if (!Paused)
                    {
                        Services.Story.ChapterUnlocked?.Invoke(element);
                    }
                }
            }
        }

        /// <summary>
        /// The script's prePublish runs before the base publish and postPublish runs after it. This
        /// lets the script save values before base.Publish changes them and react once it has
        /// finished.
        /// </summary>
        public override void Publish()
        {
            if (_isPublishing)
            {
                return;
            }

            _isPublishing = true;

            if (_prePublish != null)
            {
                Invoke("prePublish", _prePublish);
            }

            base.Publish();

            if (_postPublish != null)
            {
                Invoke("postPublish", _postPublish);
            }

            _isPublishing = false;
        }

        protected override void UpdateAvailability()
        {
            base.UpdateAvailability();

            if (_updateAvailability == null)
            {
                return;
            }

            Invoke("updateAvailability", _updateAvailability);
        }

        /// <summary>
        /// Produces three sections joined by '|': achievements as "id,unlocked,date!" with the date
        /// in round-trip "o" format; chapters as "id,unlocked!"; and the script's own string in
        /// UTF-8 Base64. For example, one locked achievement 1 and one unlocked chapter 4 give
        /// "1,False,&lt;date&gt;!|4,True!|&lt;base64&gt;". Base64 keeps any '|' or '!' in the
        /// script state from breaking the split in SetInternalState.
        /// </summary>
        public override string GetInternalState()
        {
            var stringBuilder = new StringBuilder();
            foreach (var element in AchievementList)
            {
                stringBuilder.Append(element.Id);
                stringBuilder.Append(",");
                stringBuilder.Append(element.IsUnlocked);
                stringBuilder.Append(",");
                stringBuilder.Append(element.DateUnlocked.ToString("o"));
                stringBuilder.Append("!");
            }
            stringBuilder.Append("|");

            foreach (var element in StoryChapterList)
            {
                stringBuilder.Append(element.Id);
                stringBuilder.Append(",");
                stringBuilder.Append(element.IsUnlocked);
                stringBuilder.Append("!");
            }
            stringBuilder.Append("|");

            // The third section is left empty when the script has no getInternalState.
            if (_getInternalState != null)
            {
                var externalState = ConvertToClass<string>(Invoke("getInternalState", _getInternalState), "getInternalState") ?? "";

                if (externalState != null)
                {
                    stringBuilder.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(externalState)));
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reverses GetInternalState. Ids that are not registered are skipped, so the script must
        /// register its achievements and chapters before restoring state for them to be applied.
        /// The parse calls throw on malformed fields instead of skipping them.
        /// </summary>
        public override void SetInternalState(string state)
        {
            var splitState = state.Split(new char[] { '|' });

            if (splitState.Length > 0)
            {
                var achievements = splitState[0].Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var element in achievements)
                {
                    var info = element.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    var id = int.Parse(info[0]);
                    if (TryGetAchievementById(id, out Achievement a))
                    {
                        a.IsUnlocked = bool.Parse(info[1]);
                        a.DateUnlocked = DateTime.Parse(info[2]);
                    }
                }
            }

            if (splitState.Length > 1)
            {
                var storyChapters = splitState[1].Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var element in storyChapters)
                {
                    var info = element.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    var id = int.Parse(info[0]);
                    if (TryGetStoryChapterById(id, out StoryChapter s))
                    {
                        s.IsUnlocked = bool.Parse(info[1]);
                    }
                }
            }

            // An empty third section decodes to an empty string, which is still passed to
            // setInternalState.
            if (splitState.Length > 2 && _setInternalState != null)
            {
                var externalState = Encoding.UTF8.GetString(Convert.FromBase64String(splitState[2]));

                Invoke("setInternalState", _setInternalState, externalState);
            }
        }

        /// <summary>
        /// The view getters below share one pattern: call the script, require a ViewProxy, and
        /// reject popups through GetIfNotPopup. Each returns null when its function is absent or
        /// its result is invalid.
        /// </summary>
        public ViewProxy GetEquationOverlay()
        {
            if (_getEquationOverlay == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getEquationOverlay", _getEquationOverlay), "getEquationOverlay"), "getEquationOverlay");
        }

        public ViewProxy GetEquationUnderlay()
        {
            if (_getEquationUnderlay == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getEquationUnderlay", _getEquationUnderlay), "getEquationUnderlay"), "getEquationUnderlay");
        }

        public ViewProxy GetEquationDelegate()
        {
            if (_getEquationDelegate == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getEquationDelegate", _getEquationDelegate), "getEquationDelegate"), "getEquationDelegate");
        }

        public ViewProxy GetCurrencyBarDelegate()
        {
            if (_getCurrencyBarDelegate == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getCurrencyBarDelegate", _getCurrencyBarDelegate), "getCurrencyBarDelegate"), "getCurrencyBarDelegate");
        }

        public ViewProxy GetUpgradeListDelegate()
        {
            if (_getUpgradeListDelegate == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getUpgradeListDelegate", _getUpgradeListDelegate), "getUpgradeListDelegate"), "getUpgradeListDelegate");
        }

        public ViewProxy GetUIDelegate()
        {
            if (_getUIDelegate == null)
            {
                return null;
            }

            return GetIfNotPopup(ConvertToClass<ViewProxy>(Invoke("getUIDelegate", _getUIDelegate), "getUIDelegate"), "getUIDelegate");
        }

        /// <summary>
        /// A PopupProxy is a ViewProxy subtype but is not accepted where an embedded view is
        /// expected. It is reported as an error and replaced by null.
        /// </summary>
        private ViewProxy GetIfNotPopup(ViewProxy view, string methodName)
        {
            if (view is PopupProxy)
            {
                Services.Context.SetError(methodName + ": The value cannot be of type 'Popup'.");
                return null;
            }

            return view;
        }

        /// <summary>
        /// Returns null when the id is already used, leaving the first registration in place.
        /// </summary>
        public AchievementCategory AddAchievementCategory(int id, string name)
        {
            if (_achievementCategoryIds.ContainsKey(id))
            {
                return null;
            }

            var category = new AchievementCategory(id, name);
            AchievementCategoryList.Add(category);
            _achievementCategoryIds[id] = category;
            return category;
        }

        public Achievement AddAchievement(int id, AchievementCategory category, string name, string description, string hint, bool isSecret, Func<bool> canBeUnlocked, Func<double> getProgress = null)
        {
            if (_achievementIds.ContainsKey(id))
            {
                return null;
            }

            AchievementCategory effectiveCategory = category != null ? category : _dummyCategory;
            
            var achievement = new Achievement(id, effectiveCategory, name, description, 0, canBeUnlocked);
            achievement.GetProgress = getProgress;
            achievement.IsSecret = isSecret;
            achievement.Hint = hint;
            achievement.IsCustom = true;
            AchievementList.Add(achievement);
            _achievementIds[id] = achievement;
            return achievement;
        }

        public bool TryGetAchievementById(int id, out Achievement achievement)
        {
            return _achievementIds.TryGetValue(id, out achievement);
        }

        /// <summary>
        /// Returns null for a duplicate id. Otherwise the chapter is indexed and appended in
        /// registration order, which is the order DoUnlockablesTick checks them.
        /// </summary>
        public StoryChapter AddStoryChapter(int id, string title, List<string> lines, Func<bool> canBeUnlocked)
        {
            if (_storyChapterIds.ContainsKey(id))
            {
                return null;
            }

            var storyChapter = new StoryChapter(id, title, lines, canBeUnlocked);
            storyChapter.IsCustom = true;
            _storyChapterIds[id] = storyChapter;
            StoryChapterList.Add(storyChapter);
            return storyChapter;
        }

        public bool TryGetStoryChapterById(int id, out StoryChapter chapter)
        {
            return _storyChapterIds.TryGetValue(id, out chapter);
        }

        /// <summary>
        /// Splits on CRLF, CR or LF and blanks every line that starts with "import", keeping one
        /// line per original line so line positions in the parsed script still match the source.
        /// Only lines with "import" at column 0 are blanked; indented ones are kept.
        /// </summary>
        private string SanitizeScript(string script)
        {
            return string.Join("\n", Regex.Split(script, @"\r\n|\r|\n").Select(l => l.StartsWith("import") ? "" : l));
        }

        /// <summary>
        /// The dynamic value is called with the active language code. A null, undefined or empty
        /// result falls back to the static value, and if that is empty too an exception is thrown.
        /// The call bypasses Invoke, so the re-entry guard and the error capture do not apply.
        /// </summary>
        private string GetTranslation(string name, string staticValue, JsValue dynamicValue)
        {
            string languageCode = Localization.ActiveLanguage.Code;
            string translation = null;

            if (dynamicValue != null)
            {
                var translated = Services.Context.Invoke(dynamicValue, Services.Context.FromObject(languageCode));
                if (!translated.IsNull() && !translated.IsUndefined())
                {
                    translation = translated.ToString();
                }
            }

            if (string.IsNullOrEmpty(translation))
            {
                translation = staticValue;
            }

            if (string.IsNullOrEmpty(translation))
            {
                throw new Exception("The theory " + name + " cannot be null. Language: \"" + languageCode + "\".");
            }

            return translation;
        }
    }
}
