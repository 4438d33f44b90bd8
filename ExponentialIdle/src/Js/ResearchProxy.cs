/*
 * Extends the upgrade wrapper for a research, passing it to the base as an Other upgrade type and
 * adding a read-only power value.
 */
namespace ExponentialIdle.Js;

public class ResearchProxy : UpgradeProxy
{
    private Researches _researches;
    private Research _research;

    internal ResearchProxy(Services services, Researches researches, Research research,
            bool areActionsAllowed, bool canModifyProperties)
        : base(services, research, UpgradeProxy.UpgradeType.Other, areActionsAllowed, canModifyProperties)
    {
        _researches = researches;
        _research = research;
    }

    public double power
    {
        // Recomputed from the research collection on every read rather than cached.
        get => _researches.GetPowerOf(_research);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
}
