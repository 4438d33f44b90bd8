namespace ExponentialIdle
{
    // Repesents 3 types of ticks
    public enum TickOrigin
    {
        /// <summary>
        /// Which action produced a tick, so handlers can treat manual taps differently from idle
        /// simulation.
        /// </summary>
        Tap, // Manual tap
        Tick, // 1 Second Tick
        Idle // Idle simulation
    }
}
