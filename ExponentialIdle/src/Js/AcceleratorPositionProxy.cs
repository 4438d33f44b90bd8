/*
 * Wraps an acceleration button placement in a script-visible object with value equality. Scripts
 * get the BOTTOM and TOP constants, while internal code builds instances with From. Two instances
 * are equal whenever they hold the same placement, so a fresh object from From still matches the
 * corresponding constant under == and Equals.
 */
namespace ExponentialIdle.Js;

public class AcceleratorPositionProxy
{
    internal Options.AccelerationButtonPlacements Position;

    /// <summary>
    /// Private, so outside code can only get instances from From or from the static constants.
    /// </summary>
    private AcceleratorPositionProxy()
    {}
    
    internal static AcceleratorPositionProxy From(Options.AccelerationButtonPlacements position) => new AcceleratorPositionProxy { Position = position };
    
    public static readonly AcceleratorPositionProxy BOTTOM = new AcceleratorPositionProxy { Position = Options.AccelerationButtonPlacements.Bottom };
    public static readonly AcceleratorPositionProxy TOP = new AcceleratorPositionProxy { Position = Options.AccelerationButtonPlacements.Top };
    
    public bool Equals(AcceleratorPositionProxy rhs)
    {
        if (rhs is null) return false;
        return ReferenceEquals(this, rhs) || Position == rhs.Position;
    }

    public static bool operator ==(AcceleratorPositionProxy lhs, AcceleratorPositionProxy rhs)
    {
        if (lhs is null) return rhs is null;
        return lhs.Equals(rhs);
    }

    public static bool operator !=(AcceleratorPositionProxy lhs, AcceleratorPositionProxy rhs) => !(lhs == rhs);

    public override bool Equals(object rhs) => Equals(rhs as AcceleratorPositionProxy);

    public override int GetHashCode() => Position.GetHashCode();
}
