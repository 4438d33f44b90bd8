namespace ExponentialIdle.Js;

/// <summary>
/// The auto-buyers, auto-prestige and auto-supremacy settings, as the automation popups show
/// them. Whether a feature is unlocked is read-only; every setter checks permission first, and the
/// ratio and time follow the limits of the settings popups.
/// </summary>
public class AutomationProxy
{
    private Automation _automation;
    private Prestige _prestige;
    private bool _areActionsAllowed;

    internal AutomationProxy(Automation automation, Prestige prestige, bool areActionsAllowed)
    {
        _automation = automation;
        _prestige = prestige;
        _areActionsAllowed = areActionsAllowed;
    }

    public bool isVariableAutoBuyerEnabled
    {
        get => _automation.VariableAutoBuyer.IsEnabled;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isVariableAutoBuyerActive
    {
        get => _automation.VariableAutoBuyer.IsActive;
        set
        {
            AssertActionsAllowed();
            _automation.VariableAutoBuyer.IsActive = value;
        }
    }

    public bool isUpgradeAutoBuyerEnabled
    {
        get => _automation.UpgradeAutoBuyer.IsEnabled;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isUpgradeAutoBuyerActive
    {
        get => _automation.UpgradeAutoBuyer.IsActive;
        set
        {
            AssertActionsAllowed();
            _automation.UpgradeAutoBuyer.IsActive = value;
        }
    }

    public bool isBuyAllEnabled
    {
        get => _automation.BuyAllButton;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    // Prestige

    public bool isAutoPrestigeEnabled
    {
        get => _automation.PrestigeEnable;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isAutoPrestigeActive
    {
        get => _automation.PrestigeActive;
        set
        {
            AssertActionsAllowed();
            _automation.PrestigeActive = value;
        }
    }

    public AutoResetModesProxy autoPrestigeMode
    {
        get => AutoResetModesProxy.From(_automation.PrestigeMode);
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertNotNull(nameof(autoPrestigeMode), value);
            _automation.PrestigeMode = value.Mode;
        }
    }

    /// <summary>
    /// Ratios below 0.1 are refused, as in the auto-prestige settings popup.
    /// </summary>
    public BigNumberProxy autoPrestigeRatio
    {
        get => new BigNumberProxy(_automation.PrestigeRatio);
        set
        {
            var ratio = AssertRatio(nameof(autoPrestigeRatio), value);
            _automation.PrestigeRatio = ratio;
            _automation.PrestigeRatioString = ratio.ToString(1);
        }
    }

    /// <summary>
    /// In seconds; at least 30, as in the auto-prestige settings popup.
    /// </summary>
    public double autoPrestigeTime
    {
        get => _automation.PrestigeTime;
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertGE(value, 30);
            _automation.PrestigeTime = (long)value;
        }
    }

    public string autoPrestigeExpression
    {
        get => _automation.PrestigeExpression.ExpressionString;
        set
        {
            AssertActionsAllowed();
            _automation.PrestigeExpression.ExpressionString = value ?? "";
        }
    }

    /// <summary>
    /// db/b, the value the ratio mode compares with its ratio.
    /// </summary>
    public BigNumberProxy currentPrestigeRatio
    {
        get => new BigNumberProxy(_prestige.GetDeltaBRatio());
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    // Supremacy

    public bool isAutoSupremacyEnabled
    {
        get => _automation.SupremacyEnable;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isAutoSupremacyActive
    {
        get => _automation.SupremacyActive;
        set
        {
            AssertActionsAllowed();
            _automation.SupremacyActive = value;
        }
    }

    /// <summary>
    /// Auto-supremacy has no TIME mode; setting it throws.
    /// </summary>
    public AutoResetModesProxy autoSupremacyMode
    {
        get => AutoResetModesProxy.From(_automation.SupremacyMode);
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertNotNull(nameof(autoSupremacyMode), value);
            _automation.SupremacyMode = value.ToSupremacyMode();
        }
    }

    /// <summary>
    /// Ratios below 0.1 are refused, as in the auto-supremacy settings popup.
    /// </summary>
    public BigNumberProxy autoSupremacyRatio
    {
        get => new BigNumberProxy(_automation.SupremacyRatio);
        set
        {
            var ratio = AssertRatio(nameof(autoSupremacyRatio), value);
            _automation.SupremacyRatio = ratio;
            _automation.SupremacyRatioString = ratio.ToString(1);
        }
    }

    public string autoSupremacyExpression
    {
        get => _automation.SupremacyExpression.ExpressionString;
        set
        {
            AssertActionsAllowed();
            _automation.SupremacyExpression.ExpressionString = value ?? "";
        }
    }

    /// <summary>
    /// The dψ ratio, the value the ratio mode compares with its ratio.
    /// </summary>
    public BigNumberProxy currentSupremacyRatio
    {
        get => new BigNumberProxy(_prestige.GetDeltaPsiRatio());
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    /// <summary>
    /// Ratios below 0.1 are refused, as in the settings popups.
    /// </summary>
    private BigNumber AssertRatio(string name, BigNumberProxy value)
    {
        AssertActionsAllowed();
        AssertionHelper.AssertNotNull(name, value);
        var ratio = value.ToBigNumber();
        if (ratio < BigNumber.From(0.1))
            ExceptionHelper.Throw("The ratio must be at least 0.1.");
        return ratio;
    }

    private void AssertActionsAllowed()
    {
        if (!_areActionsAllowed)
            ExceptionHelper.ThrowErrorActionNotAllowed();
    }
}
