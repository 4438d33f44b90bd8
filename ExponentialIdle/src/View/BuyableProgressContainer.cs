/*
 * Declares enums for how a buyable is displayed and which category it belongs to.
 */
using System.Numerics;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public enum BuyableDisplayModes
    {
        Description,
        Info
    }

    /// <summary>
    /// The custom theory categories repeat the four theory categories in the same order.
    /// </summary>
    public enum BuyableTypes
    {
        Variable,
        Upgrade,
        StarBonus,
        Research,
        TheoryUpgrades,
        TheoryPermamentUpgrades,
        TheoryMilestoneUpgrades,
        TheorySingularUpgrades,
        CustomTheoryUpgrades,
        CustomTheoryPermamentUpgrades,
        CustomTheoryMilestoneUpgrades,
        CustomTheorySingularUpgrades,
    }
}
