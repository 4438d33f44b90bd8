/*
 * Shows a two-column text summary of game state and refreshes it after each game tick. Init stores
 * the app, binds a new context to the view and schedules one update in step with the game thread.
 * Connect subscribes Update to tick completion and Disconnect removes it, so Init must run before
 * either. Update reads every value first, then builds both label strings on the main thread and
 * assigns them to the context.
 */
using ExponentialIdle.Controller;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryBar : ContentView {
        private App _app = null;
        private SummaryBarContext _context = null;
        private string _stringCurrencyInfinity = Localization.Get("CurrencyInfinity");
        private string _stringInterrogationMarks = Localization.ActiveLanguage.AntiDirectionCharacter + Localization.Get("AchievementPage6");

        public SummaryBar() {
            InitializeComponent();
        }

        public void Init(App app) {
            _app = app;

            _context = new SummaryBarContext();
            BindingContext = _context;

            // Runs one update in step with the game thread so the labels have content before any
            // tick arrives.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                _context.LineHeightWithStudents = 0.84;
        }

        public void Connect() {
            _app.TimeUpdater.TickCompleted += Update;
            // Also schedules an immediate update, so labels catch up with any changes made while
            // disconnected.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Disconnect() {
            _app.TimeUpdater.TickCompleted -= Update;
        }

        /// <summary>
        /// Every value is read into locals here, before the hop to the main thread, so the queued
        /// lambda only formats these captured values.
        /// </summary>
        private void Update() {
            BigNumber effectiveDelta = _app.Time.EffectiveDelta;
            BigNumber time = _app.Time.Value;
            BigNumber functionValue = _app.Function.Value;
            double prestigePercentage = _app.Prestige.GetPrestigePercentage();
            BigNumber functionB = _app.Function.B;
            BigNumber deltaB = _app.Prestige.GetDeltaB();
            BigNumber variableValue = _app.Variables.ComposeAll();
            bool isStudentAvailable = _app.Story.SuccessfulCareer.IsUnlocked;
            BigNumber phiValue = _app.Researches.ComposeAllPhi();
            bool isTheoryAvailable = _app.Researches.IsTheoryAvailable;
            BigNumber tau = _app.Theories.ComposeAllTau() * _app.CustomTheories.ComposeAllTau();

            MainThread.InvokeOrQueue("SummaryBar", () => {
                const BigNumber.ToStringRoundingRule roundingRule = BigNumber.ToStringRoundingRule.Down;

                _context.IsStudentAvailable = isStudentAvailable;

                StringBuilder leftLabelBuilder = new StringBuilder();

                // With students unlocked, each label gains a leading line, giving four lines per
                // side instead of three.
                if (isStudentAvailable) {
                    phiValue.ToString(2, leftLabelBuilder);
                    leftLabelBuilder.Append('\n');
                }

                effectiveDelta.ToString(2, leftLabelBuilder);
                leftLabelBuilder.Append('\n');
                time.ToString(2, leftLabelBuilder);
                leftLabelBuilder.Append("\n$");
                leftLabelBuilder.Append(FormatFunctionValue(functionValue));
                _context.LeftLabel = leftLabelBuilder.ToString();

                StringBuilder rightLabelBuilder = new StringBuilder();

                if (isStudentAvailable) {
                    // Until a theory is available, a placeholder string stands in for the tau
                    // value.
                    if (!isTheoryAvailable)
                        rightLabelBuilder.Append(_stringInterrogationMarks);
                    else
                        rightLabelBuilder.Append(tau.ToString(2, 1, BigNumber.ToStringRoundingRule.Down));

                    rightLabelBuilder.Append('\n');
                }

                // Past 100% prestige, or once B exceeds one, the B gain is shown; otherwise the
                // percentage is shown with two decimals, so 42.5 becomes "42.50%".
                if (prestigePercentage > 100 || functionB > BigNumber.One)
                    deltaB.ToString(3, rightLabelBuilder, 1, roundingRule);
                else {
                    rightLabelBuilder.Append(prestigePercentage.ToString("0.00"));
                    rightLabelBuilder.Append('%');
                }

                rightLabelBuilder.Append('\n');
                functionB.ToString(3, rightLabelBuilder, 1, roundingRule);

                rightLabelBuilder.Append('\n');
                variableValue.ToString(1, rightLabelBuilder);
                _context.RightLabel = rightLabelBuilder.ToString();
            });
        }

        /// <summary>
        /// Returns the localized infinity string when prestige treats the value as infinite;
        /// otherwise the value is formatted rounding down.
        /// </summary>
        string FormatFunctionValue(BigNumber value) {
            if (_app.Prestige.IsInfinite(value))
                return _stringCurrencyInfinity;
            else
                return value.ToString(4, int.MaxValue, BigNumber.ToStringRoundingRule.Down);
        }
    }
}
