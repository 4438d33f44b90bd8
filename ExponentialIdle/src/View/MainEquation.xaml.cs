/*
 * Shows the main equation: a text label for each of eight function layers and a graph of the
 * function's value. `Init` must run once before `Connect` or `Disconnect`. It ties the graph to
 * every tick and to prestige resets for the view's whole life. `Connect` and `Disconnect` only
 * switch the per-tick refresh of the layer labels on and off. Game state is read on the tick side,
 * and the labels are then written through `MainThread.InvokeOrQueue`.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ExponentialIdle.Controller;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainEquation : ContentView
    {
        private App _app;
        private MainEquationContext _context;
        /// <summary>
        /// Built once when the view is constructed, and shared by every layer label that is still
        /// locked.
        /// </summary>
        private string _stringXiLocked = Localization.ActiveLanguage.AntiDirectionCharacter + LatexUtils.ReplaceNumberE(Localization.Get("MainPageXiLocked"));

        public MainEquation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// `Disconnect` does not remove the tick and prestige handlers added here, so the graph
        /// keeps collecting values while the view is disconnected.
        /// </summary>
        public void Init(App app)
        {
            _app = app;
            _context = new MainEquationContext();
            BindingContext = _context;
            EquationGraph.Init(_app, "MainEquationGraph");
            _app.TimeUpdater.TickCompleted += UpdateEquationGraph;
            _app.Prestige.PostPerform += OnPostPrestige;
            // Fills the labels straight away instead of leaving them blank until the first tick.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Connect()
        {
            // Each call adds another handler, so calls must be paired with `Disconnect` to avoid
            // refreshing several times per tick.
            _app.TimeUpdater.TickCompleted += Update;
            EquationGraph.Connect();
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;
            EquationGraph.Disconnect();
        }

        private void Update()
        {
            // These values are copied into locals before queuing, so the UI lambda works on one
            // consistent snapshot taken at the tick.
            var functionActiveLayerCount = _app.Function.ActiveLayerCount;
            var functionLayerValues = _app.Function.Layers.Select(item => item.Value).ToList();
            bool isPhiUnlocked = _app.Story.SuccessfulCareer.IsUnlocked;
            bool isTauUnlocked = _app.Researches.IsTheoryAvailable;

            MainThread.InvokeOrQueue("MainEquation", () =>
            {
                this.functionActiveLayerCount = functionActiveLayerCount;
                this.functionLayerValues = functionLayerValues;
                this.isPhiUnlocked = isPhiUnlocked;
                this.isTauUnlocked = isTauUnlocked;
                UpdateMain();

                // With `ActiveLayerCount` 3, labels 1 to 3 show list entries 0 to 2 and labels 4
                // to 8 show the locked text. The list must hold at least as many entries as the
                // active count.
                FunctionLayerValue1.Text = functionActiveLayerCount >= 1 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[0], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue2.Text = functionActiveLayerCount >= 2 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[1], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue3.Text = functionActiveLayerCount >= 3 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[2], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue4.Text = functionActiveLayerCount >= 4 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[3], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue5.Text = functionActiveLayerCount >= 5 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[4], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue6.Text = functionActiveLayerCount >= 6 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[5], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue7.Text = functionActiveLayerCount >= 7 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[6], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
                FunctionLayerValue8.Text = functionActiveLayerCount >= 8 ?
                    LatexUtils.ReplaceNumberE(FormattingUtils.FormatNumber(functionLayerValues[7], FormattingUtils.FormattingType.Big)) :
                    _stringXiLocked;
            });
        }

        private void UpdateEquationGraph()
        {
            // Compresses huge values into a small plot range as log10(log10(v)+1). For example, v
            // = 1e100 gives log10(101), about 2.004, and v = 1 gives 0.
            var graphValue = (float)((_app.Function.Value.Log10() + BigNumber.One).Log10()).ToDouble();
            EquationGraph.AddValue(graphValue);
        }

        private void OnPostPrestige(ResetType resetType)
        {
            // Every reset type clears the graph, and the clear runs through the main-thread queue
            // because the handler is a UI change.
            MainThread.InvokeOrQueue(EquationGraph.ClearGraph);
        }
    }
}
