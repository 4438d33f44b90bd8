namespace ExponentialIdle.View
{
    /// <summary>
    /// Options shared by every buyable list. The view models read Mode and IsSettingsActive under
    /// a lock on this instance, from the game thread.
    /// </summary>
    public class GlobalBuyableOptions
    {
        public BuyableDisplayModes Mode { get; set; } = BuyableDisplayModes.Description;
        public bool IsSettingsActive { get; set; }
    }

    /// <summary>
    /// Options of one buyable list, handed to each of its rows.
    /// </summary>
    public class BuyableOptions
    {
        public bool UseAutoBuyer { get; set; }
        public bool IsRefundActive { get; set; }
        public bool IsMinimal { get; set; }
        public bool HideBuyAmount { get; set; }
        public BuyableTypes BuyableType { get; set; }
    }
}
