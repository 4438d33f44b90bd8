/*
 * Exposes graph quality choices to scripts as LOW, MEDIUM and HIGH constants, and wraps the
 * current option value through From. Equality compares the wrapped quality, not identity.
 * SettingsProxy.graphQuality builds a new instance on each read, and that instance still equals
 * the matching constant.
 */
namespace ExponentialIdle.Js;

public class GraphQualityProxy
{
    internal Options.GraphQualities Quality;

    private GraphQualityProxy()
    {}
    
    internal static GraphQualityProxy From(Options.GraphQualities quality) => new GraphQualityProxy { Quality = quality };
    
    public static readonly GraphQualityProxy LOW = new GraphQualityProxy { Quality = Options.GraphQualities.Low };
    public static readonly GraphQualityProxy MEDIUM = new GraphQualityProxy { Quality = Options.GraphQualities.Medium };
    public static readonly GraphQualityProxy HIGH = new GraphQualityProxy { Quality = Options.GraphQualities.High };
    
    /// <summary>
    /// Null is never equal; otherwise the same object or the same quality counts as equal. The ==
    /// operator handles a null left side itself and then delegates here.
    /// </summary>
    public bool Equals(GraphQualityProxy rhs)
    {
        if (rhs is null) return false;
        return ReferenceEquals(this, rhs) || Quality == rhs.Quality;
    }

    public static bool operator ==(GraphQualityProxy lhs, GraphQualityProxy rhs)
    {
        if (lhs is null) return rhs is null;
        return lhs.Equals(rhs);
    }

    public static bool operator !=(GraphQualityProxy lhs, GraphQualityProxy rhs) => !(lhs == rhs);

    public override bool Equals(object rhs) => Equals(rhs as GraphQualityProxy);

    public override int GetHashCode() => Quality.GetHashCode();
}
