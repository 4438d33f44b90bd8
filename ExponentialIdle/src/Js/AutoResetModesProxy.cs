namespace ExponentialIdle.Js;

/// <summary>
/// The modes of auto-prestige and auto-supremacy ("AutoResetMode" in scripts). Auto-supremacy has
/// no TIME mode. From creates a new instance on every read, so compare with == or Equals, which
/// match on the mode.
/// </summary>
public class AutoResetModesProxy
{
    internal Automation.PrestigeModes Mode;

    private AutoResetModesProxy()
    {}

    internal static AutoResetModesProxy From(Automation.PrestigeModes mode) => new AutoResetModesProxy { Mode = mode };

    internal static AutoResetModesProxy From(Automation.SupremacyModes mode) =>
        From(mode == Automation.SupremacyModes.Ratio ? Automation.PrestigeModes.Ratio : Automation.PrestigeModes.MathExpression);

    /// <summary>
    /// Throws for TIME, which auto-supremacy does not have.
    /// </summary>
    internal Automation.SupremacyModes ToSupremacyMode()
    {
        if (Mode == Automation.PrestigeModes.Time)
            ExceptionHelper.Throw("Auto-supremacy has no time mode.");

        return Mode == Automation.PrestigeModes.Ratio ? Automation.SupremacyModes.Ratio : Automation.SupremacyModes.MathExpression;
    }

    public static readonly AutoResetModesProxy RATIO = new AutoResetModesProxy { Mode = Automation.PrestigeModes.Ratio };
    public static readonly AutoResetModesProxy TIME = new AutoResetModesProxy { Mode = Automation.PrestigeModes.Time };
    public static readonly AutoResetModesProxy MATH_EXPRESSION = new AutoResetModesProxy { Mode = Automation.PrestigeModes.MathExpression };

    public bool Equals(AutoResetModesProxy rhs)
    {
        if (rhs is null) return false;
        return ReferenceEquals(this, rhs) || Mode == rhs.Mode;
    }

    public static bool operator ==(AutoResetModesProxy lhs, AutoResetModesProxy rhs)
    {
        if (lhs is null) return rhs is null;
        return lhs.Equals(rhs);
    }

    public static bool operator !=(AutoResetModesProxy lhs, AutoResetModesProxy rhs) => !(lhs == rhs);

    public override bool Equals(object rhs) => Equals(rhs as AutoResetModesProxy);

    public override int GetHashCode() => Mode.GetHashCode();
}
