namespace ExponentialIdle
{
    /// <summary>
    /// The save slot (1 to 5) that this instance of the game last switched to.
    /// </summary>
    public static class InstanceTracker
    {
        public static int SlotIndex { get; set; } = 1;
    }
}
