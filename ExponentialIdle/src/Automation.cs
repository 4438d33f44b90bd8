/*
 * Gathers the automation settings: two auto-buyers, the buy-all toggle, the prestige and supremacy
 * auto-trigger settings, and a shared rate. Init must run before Reset, because Init creates the
 * two expression bundles from the supplied context factory and Reset dereferences them. Reset
 * passes the reset type down to both auto-buyers and both bundles. Only a full reset puts the
 * remaining settings back to their defaults.
 */
using System;
using ExponentialIdle.Expressions;
using Xamarin.Forms;

namespace ExponentialIdle
{
    public class Automation : NotifyPropertyChangedBase
    {
        // Variables
        public AutoBuyer VariableAutoBuyer { get; } = new AutoBuyer();

        // Upgrades
        public AutoBuyer UpgradeAutoBuyer { get; } = new AutoBuyer();

        private bool _buyAllButton;
        public bool BuyAllButton
        {
            get => _buyAllButton;
            set => SetField(ref _buyAllButton, value);
        }

        // Prestige
        public bool PrestigeEnable { get; set; }
        public bool PrestigeActive { get; set; }

        private static BigNumber _defaultRatio = BigNumber.One;
        public BigNumber PrestigeRatio { get; set; } = _defaultRatio;
        /// <summary>
        /// This is evaluated on every access rather than stored, so each use formats the shared
        /// default ratio afresh with ToString(1).
        /// </summary>
        private static string _defaultRatioString => _defaultRatio.ToString(1);
        public string PrestigeRatioString { get; set; } = _defaultRatioString;
        private const long _defaultPrestigeTime = 60;
        public long PrestigeTime { get; set; } = _defaultPrestigeTime;

        /// <summary>
        /// Prestige can trigger by ratio, by elapsed time or by an expression, while supremacy
        /// below has no time mode.
        /// </summary>
        public enum PrestigeModes
        {
            Ratio,
            Time,
            MathExpression,
        }

        public PrestigeModes PrestigeMode { get; set; }

        public Bundle PrestigeExpression { get; private set; }

        // Supremacy
        public bool SupremacyEnable { get; set; }
        public bool SupremacyActive { get; set; }

        public BigNumber SupremacyRatio { get; set; } = _defaultRatio;
        public string SupremacyRatioString { get; set; } = _defaultRatioString;

        public enum SupremacyModes
        {
            Ratio,
            MathExpression
        }

        public SupremacyModes SupremacyMode { get; set; }

        public Bundle SupremacyExpression { get; private set; }

        // General
        public const int DefaultRate = 5000;

        private int _rate = DefaultRate;
        public int Rate
        {
            get => _rate;
            set => SetField(ref _rate, value);
        }

        /// <summary>
        /// Each bundle gets its own context built for its reset type, so the factory is called
        /// twice, once per type.
        /// </summary>
        public void Init(Func<ResetType, Context> contextCreator)
        {
            PrestigeExpression = new Bundle(contextCreator(ResetType.Prestige), ResetType.Prestige);
            SupremacyExpression = new Bundle(contextCreator(ResetType.Supremacy), ResetType.Supremacy);
        }

        public void Reset(ResetType resetType)
        {
            VariableAutoBuyer.Reset(resetType);
            UpgradeAutoBuyer.Reset(resetType);

            // The settings inside this block survive prestige and supremacy. Only a full reset
            // restores their defaults, which includes clearing both expression strings.
            if(resetType == ResetType.FullReset)
            {
                BuyAllButton = false;

                // Prestige
                PrestigeEnable = false;
                PrestigeActive = false;
                PrestigeMode = PrestigeModes.Ratio;
                PrestigeRatio = _defaultRatio;
                PrestigeRatioString = _defaultRatioString;
                PrestigeTime = _defaultPrestigeTime;
                PrestigeExpression.ExpressionString = "";

                // Supremacy
                SupremacyMode = SupremacyModes.Ratio;
                SupremacyRatio = _defaultRatio;
                SupremacyRatioString = _defaultRatioString;
                SupremacyExpression.ExpressionString = "";

                SupremacyEnable = false;
                SupremacyActive = false;

                // General
                Rate = DefaultRate;
            }
            // These calls run for every reset type and come after the strings are cleared above,
            // so on a full reset the bundles reset with empty expressions.
            PrestigeExpression.Reset(resetType);
            SupremacyExpression.Reset(resetType);
        }
    }
}
