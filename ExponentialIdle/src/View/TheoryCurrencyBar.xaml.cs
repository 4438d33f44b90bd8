/*
 * Shows the active theory's tau and its visible currencies as a row of labels whose text is bound
 * to a context object. Init stores the app and theory source and refreshes once on the game
 * thread. Connect then refreshes after every completed tick, and Disconnect stops that. Update
 * gathers values on the calling thread and queues the label work on the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TheoryCurrencyBar : ContentView
    {
        App _app;
        TheoriesBase _theories;
        TheoryCurrencyBarContext _context;

        public TheoryCurrencyBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before Connect, Disconnect or any Update, since those dereference _app and
        /// _theories.
        /// </summary>
        public void Init(App app, TheoriesBase theories)
        {
            _app = app;
            _theories = theories;

            _context = new TheoryCurrencyBarContext();
            BindingContext = _context;

        
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                Update();
            });
        }

        public void Connect()
        {
            // The immediate synchronized refresh fills the bar now instead of waiting for the next
            // tick.
            _app.TimeUpdater.TickCompleted += Update;
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                Update();
            });
        }

        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;
        }

        

        /// <summary>
        /// Outlines the bar to draw the eye to it, until StopHighlight.
        /// </summary>
        public void StartHighlight()
        {
            // A dynamic resource key makes the border follow later theme changes.
            Content.SetDynamicResource(Frame.BorderColorProperty, "ColorText");
        }

        public void StopHighlight()
        {
            Content.SetDynamicResource(Frame.BorderColorProperty, "ColorBorder");
        }

        private void Update()
        {
            Theory theory = _theories.ActiveTheory;

            List<BigNumber> currencies = new List<BigNumber>();
            List<String> currencyUnits = new List<String>();
            // A null theory yields zero here, but the block below is then skipped and the labels
            // keep their old text.
            BigNumber tau = theory?.Tau ?? BigNumber.Zero;
            
            if (theory is CustomTheory customTheory)
            {
                // Custom theories show the tau reported by CustomTheories rather than their own
                // Tau value.
                tau = _app.CustomTheories.GetEffectiveTau(customTheory);
            }

            if (theory != null)
            {
                // Hidden currencies are skipped, so the lists are compacted: if only currencies 0
                // and 2 are visible, they fill label slots 1 and 2.
                for (int i = 0; i < theory.CurrencyList.Count; i++)
                {
                    if (theory.IsCurrencyVisible(i))
                    {
                        currencies.Add(theory.CurrencyList[i].Value);
                        currencyUnits.Add(theory.CurrencyList[i].Units);
                    }
                }
                

                MainThread.InvokeOrQueue("TheoryCurrencyBar", () =>
                {
                    // The expected count is one label per visible currency plus one for tau when
                    // supported, e.g. 2 currencies with tau gives 3. Labels are rebuilt only on a
                    // mismatch; otherwise only the bound text changes.
                    if (CurrencyGrid.Children.Count != currencies.Count + (theory.IsTauSupported() ? 1 : 0))
                    {
                        while (CurrencyGrid.Children.Count > 0)
                        {
                            CurrencyGrid.Children.RemoveAt(0);
                        }

                        if (theory.IsTauSupported())
                        {
                            AddNewTheoryLabel(0, nameof(TheoryCurrencyBarContext.TauValue));
                        }

                        for (int i = 0; i < currencies.Count; i++)
                        {
                            // Using the current child count as the column places each currency
                            // after the tau label when there is one.
                            AddNewTheoryLabel(CurrencyGrid.Children.Count, "CurrencyTheoryLabel" + (i + 1).ToString());
                        }
                    }

                    BigNumber.ToStringRoundingRule displayRule = BigNumber.ToStringRoundingRule.Down;

                    _context.TauValue = tau.ToString(2, 2, displayRule) + theory.Symbol;
                    if (currencies.Count > 0)
                        _context.CurrencyTheoryLabel1 = currencies[0].ToString(2, 2, displayRule) + currencyUnits[0];
                    if (currencies.Count > 1)
                        _context.CurrencyTheoryLabel2 = currencies[1].ToString(2, 2, displayRule) + currencyUnits[1];
                    if (currencies.Count > 2)
                        _context.CurrencyTheoryLabel3 = currencies[2].ToString(2, 2, displayRule) + currencyUnits[2];
                });
            }
        }


        /// <summary>
        /// Puts the label in the given column of row 0, with its text bound to the named context
        /// property.
        /// </summary>
        void AddNewTheoryLabel(int index, string binding)
        {
            Label label = new Label { StyleClass = new[] { "CurrencyBarElements" } };
            label.SetBinding(Label.TextProperty, binding);
            CurrencyGrid.Children.Add(
                label,
                index,
                0);
        }
    }
}
