/*
 * Wraps a theme name string for scripts, with STANDARD, DARK and LIGHT constants taken from
 * Options and From for the current setting. Equality and hashing use the string, so any two
 * proxies holding the same theme name are equal.
 */
namespace ExponentialIdle.Js;

public class ThemeProxy
{
    internal string Theme;

    private ThemeProxy()
    {}
    
    internal static ThemeProxy From(string theme) => new ThemeProxy { Theme = theme };

    public static readonly ThemeProxy STANDARD = new ThemeProxy { Theme = Options.ThemeStandard };
    public static readonly ThemeProxy DARK = new ThemeProxy { Theme = Options.ThemeDark };
    public static readonly ThemeProxy LIGHT = new ThemeProxy { Theme = Options.ThemeLight };
    
    public bool Equals(ThemeProxy rhs)
    {
        if (rhs is null) return false;
        // String == compares contents, so a proxy from From matches a constant holding the same
        // name.
        return ReferenceEquals(this, rhs) || Theme == rhs.Theme;
    }

    public static bool operator ==(ThemeProxy lhs, ThemeProxy rhs)
    {
        if (lhs is null) return rhs is null;
        return lhs.Equals(rhs);
    }

    public static bool operator !=(ThemeProxy lhs, ThemeProxy rhs) => !(lhs == rhs);

    public override bool Equals(object rhs) => Equals(rhs as ThemeProxy);

    public override int GetHashCode() => Theme.GetHashCode();
}
